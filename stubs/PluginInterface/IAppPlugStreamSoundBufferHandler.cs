// Stand-in for the host program's plug-in interface: only the members the plug-in calls.
namespace ZalriDor.MorphVOX.PluginInterface
{
	/// <summary>
	/// The host's sound-buffer handler that it hands to the plug-in. Buffers are 44100 Hz,
	/// 16-bit, mono PCM.
	/// </summary>
	public interface IAppPlugStreamSoundBufferHandler
	{
		void PreviewStreamBuffer(byte[] buffer);
		void StopStreamBuffer();
		bool IsPlayingAsync();
	}
}
