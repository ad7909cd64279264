/*
 * Names the kinds of media transformer as plain enum values.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Enums;

public enum MediaTransformerType
{

	FaceSwap,
	AiEffect,
	AiMotion,
	AiBackgroundRemover,
	GreenScreenBackgroundRemover,
}
