/*
 * Adds IServiceCollection helpers that register transformers, preview providers, layer types and
 * editor panels. Each helper first scans the existing descriptors, so calling it again does not
 * add a second copy. Transformers and preview providers are matched by implementation type, so
 * several implementations can share one service type and be resolved as a collection. Layer types
 * are matched by key, ignoring case, and the new one replaces the earlier one. Panels are matched
 * on layer type, placement and component type. AllowOnlyLayerTypes and AddLayerType also update
 * the static LayerTypeCatalog as soon as they are called, not when the container is built.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Extensions;

public static class SessionTransformerServiceExtensions
{
    /// <summary>
    /// Adds T only when no descriptor already has T as its service type, whatever that descriptor's
    /// lifetime or implementation.
    /// </summary>
    public static IServiceCollection TryAddSingletonService<T>(this IServiceCollection services) where T : class
    { 
        for (int i = 0; i < services.Count; i++)
        {
            if (services[i].ServiceType == typeof(T))
            {
                return services;
            }
        }

        services.AddSingleton<T>();
        return services;
    }

	/// <summary>
	/// Registers a session transformer once, together with the shared job board accessor.
	/// </summary>
	public static IServiceCollection AddSessionMediaTransformer<TTransformer>(this IServiceCollection services)
		where TTransformer : class, ISessionMediaTransformer
    {
        // Every transformer shares the job board accessor, so only the first call adds it.
        TryAddSingletonService<SessionJobBoardAccessor>(services);
        
        // Matching on both service and implementation type lets different transformers each
        // register under ISessionMediaTransformer, while registering the same transformer twice
        // adds nothing.
        for (int i = 0; i < services.Count; i++)
        {
            if (services[i].ServiceType == typeof(ISessionMediaTransformer) 
                && services[i].ImplementationType == typeof(TTransformer))
            {
                return services;
            }
        }

        services.AddSingleton<ISessionMediaTransformer, TTransformer>();

        return services;
    }

    /// <summary>
	/// Declares which layer types the host may build.
	/// </summary>
	public static IServiceCollection AllowOnlyLayerTypes(this IServiceCollection services, params string[] layerTypeKeys)
    {
		// The restriction is kept in LayerTypeCatalog; the collection is returned unchanged.
		LayerTypeCatalog.AllowOnly(layerTypeKeys);
        return services;
    }
	/// <summary>
	/// Registers a layer type, replacing an earlier registration with the same key.
	/// </summary>
	public static IServiceCollection AddLayerType(this IServiceCollection services, LayerTypeInfo info)
    {
		LayerTypeCatalog.Register(info);
        // Only instance registrations are compared. A key that matches apart from case, e.g.
        // "Overlay" and "overlay", is replaced in place, so the descriptor keeps its position.
        for (int i = 0; i < services.Count; i++)
        {
            if (services[i].ServiceType == typeof(LayerTypeInfo))
            {
				var alreadyAdded = services[i].ImplementationInstance as LayerTypeInfo;
				if (alreadyAdded != null && string.Equals(alreadyAdded.Key, info.Key, StringComparison.OrdinalIgnoreCase))
                {
                    services[i] = ServiceDescriptor.Singleton(info);
                    return services;
                }
            }
        }
        services.AddSingleton<LayerTypeInfo>(info);
        return services;
    }
	
	public static IServiceCollection AddLayerPreviewProvider<TProvider>(this IServiceCollection services)
		where TProvider : class, ILayerPreviewProvider
	{
		for (int i = 0; i < services.Count; i++)
		{
			if (services[i].ServiceType == typeof(ILayerPreviewProvider) && services[i].ImplementationType == typeof(TProvider))
			{
				return services;
			}
		}
		services.AddSingleton<ILayerPreviewProvider, TProvider>();
		return services;
	}

	public static IServiceCollection AddLayerEditorPanel(this IServiceCollection services, LayerEditorPanelInfo panel)
	{
		for (int i = 0; i < services.Count; i++)
		{
			if (services[i].ServiceType == typeof(LayerEditorPanelInfo))
			{
				// It counts as a duplicate only when layer type (ignoring case), placement and
				// component type all match; the same component in another placement is added.
				if (services[i].ImplementationInstance is LayerEditorPanelInfo existing &&
					string.Equals(existing.LayerType, panel.LayerType, StringComparison.OrdinalIgnoreCase) &&
					existing.Placement == panel.Placement && existing.ComponentType == panel.ComponentType)
				{
					return services;
				}
			}
		}
		services.AddSingleton<LayerEditorPanelInfo>(panel);
		return services;
	}
}
