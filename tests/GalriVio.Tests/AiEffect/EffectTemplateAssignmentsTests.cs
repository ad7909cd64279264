/*
 * Checks AiEffectTemplateAssignments.FindTemplateNames against an in-memory ITemplateLayerLookup,
 * passing lookups, effect cloud ids and a current-event flag. Matching templates come back once
 * each, and an unnamed one shows as '#' and its number. Blank ids, a null lookup list or a lookup
 * that throws all give an empty result.
 */
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Helpers;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

namespace GalriVio.Tests.AiEffect;

public class EffectTemplateAssignmentsTests
{
    /// <summary>
    /// This fake returns the same layers whatever the layer type and flag; with Fail set it throws
    /// instead, and its event never fires.
    /// </summary>
    private sealed class Layers(params TemplateLayerUsage[] layers) : ITemplateLayerLookup
    {
        public bool Fail { get; init; }
        public IReadOnlyList<TemplateLayerUsage> FindLayers(string layerType, bool currentEventOnly)
            => Fail ? throw new InvalidOperationException("database closed") : layers;
        public event EventHandler<int>? TemplateAddedToCurrentEvent { add { } remove { } }
    }

    private static TemplateLayerUsage Layer(int template, string name, string json) => new(template, name, "layer", json);

    [Fact]
    public void Deleting_an_effect_names_each_template_that_uses_it_once()
    {
        var lookup = new Layers(
            Layer(1, "Wedding", """{"aiEffectCloudId":"e1"}"""),
            Layer(1, "Wedding", """{"AiEffectCloudId":"e1","x":3}"""),
            Layer(2, "", """{"AiEffectCloudId":"e1"}"""),
            Layer(3, "Party", """{"AiEffectCloudId":"e2"}"""),
            Layer(4, "Broken", "{not json"));

        // Template 1 has two matching rows yet is named once, and nameless template 2 is expected
        // as "#2". Template 3 uses another effect, template 4's unparsable JSON is passed over,
        // and the blank id matches nothing.
        Assert.Equal(["#2", "Wedding"], AiEffectTemplateAssignments.FindTemplateNames([lookup], ["e1", " "], true));
    }

    [Fact]
    public void No_warning_when_there_is_nothing_to_look_up_or_the_lookup_fails()
    {
        var used = new Layers(Layer(1, "Wedding", """{"AiEffectCloudId":"e1"}"""));

        Assert.Empty(AiEffectTemplateAssignments.FindTemplateNames([used], ["", " "], true));
        Assert.Empty(AiEffectTemplateAssignments.FindTemplateNames(null, ["e1"], true));
        // A lookup that throws empties the whole result, even next to one that would find e1.
        Assert.Empty(AiEffectTemplateAssignments.FindTemplateNames([used, new Layers { Fail = true }], ["e1"], false));
    }
}
