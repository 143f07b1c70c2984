// Stand-in for NatCam's option enums (interface, preview type, switches, resolution presets, focus and photo-save modes), with the values the game uses.
namespace NatCamU
{
	public enum NatCamInterface
	{
		NativeInterface
	}

	public enum PreviewType
	{
		Readable
	}

	public enum Switch
	{
		Off,
		On
	}

	public enum ResolutionPreset
	{
		HD,
		FullHD
	}

	public enum FocusMode
	{
		HybridFocus
	}

	public enum PhotoSaveMode
	{
		DoNotSave
	}
}
