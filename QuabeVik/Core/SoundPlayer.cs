/*
 * Plays sounds from embedded resources through one audio player, created once; Volume passes
 * straight through to it.
 */
using Plugin.SimpleAudioPlayer;
using QuabeVik.Core.Helpers;

namespace QuabeVik.Core
{
	public class SoundPlayer : ISoundPlayer
	{
		ISimpleAudioPlayer player;

		public SoundPlayer()
		{
			player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
		}

		public double Volume
		{
			get => player.Volume;

			set => player.Volume = value;
		}

		public void PlayEmbeddedResource(string resourceName)
		{
			// Any sound still playing is stopped before the new stream is loaded.
			if (player.IsPlaying)
				player.Stop();
			player.Load(ResourceLoader.GetEmbeddedResourceStream(resourceName));
			player.Play();
		}
	}
}
