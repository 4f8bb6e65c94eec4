/*
 * Plays sound effects and background music as an updatable game component. Each effect name gets
 * one cached instance in _instances. When that instance is already playing, short-lived extra
 * instances are created in _disposableInstances, limited per name per refresh period and by a
 * shared cap of 24. Update disposes the extras once they stop and periodically resets the per-name
 * counts. Music goes through MediaPlayer, where mute means volume 0 so the chosen volume survives,
 * and the game's Backgrounded and Resumed events pause and restart it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Linq;
using Jalreza.Core;

namespace Jalreza.XNA
{
	public class SoundManager : GameComponent
	{
		/// <summary>
		/// Cap on cached plus extra instances, checked before an extra is created and before a new
		/// name is cached.
		/// </summary>
		private const int _maxSounds = 24;

		private readonly JalrezaGame _game;
		private readonly ContentLoader _contentLoader;
		private readonly Camera _camera;

		private Dictionary<string, SoundEffectInstance> _instances;
		private List<SoundEffectInstance> _disposableInstances;
		private List<SoundEffectInstance> _instancesToDispose;

		protected string _musicName;
		private bool _sfxMuted = false;
		private bool _musicMuted = false;

		private Song _music;

		public bool Backgrounded = false;

		private Dictionary<string, int> _disposableCount;
		/// <summary>
		/// Counts down by _game.Elapsed in Update. Because it starts at 0, the first Update clears
		/// the counts and arms it with _disposableRefreshTime.
		/// </summary>
		private float _disposableCounter = 0;
		private float _disposableRefreshTime = 1;
		/// <summary>
		/// Maximum number of extra instances per name between two clearings of _disposableCount.
		/// </summary>
		private float _disposableLimit = 2;

		public int removeAndLoad;

		public bool SFXMuted { get { return _sfxMuted; } }
		public bool MusicMuted { get { return _musicMuted; } }

		private float _musicVolume = .5f;
		public float MusicVolume { get { return _musicVolume; } }
		public float DefaultMusicVolume = .5f;
		public float DefaultSFXVolume = 1;

		public SoundManager(JalrezaGame game)
			: base(game)
		{
			_game = game;

			_contentLoader = game.Services.GetService<ContentLoader>();
			_camera = game.Services.GetService<Camera>();

			_disposableInstances = new List<SoundEffectInstance>();
			_instancesToDispose = new List<SoundEffectInstance>();
			_instances = new Dictionary<string, SoundEffectInstance>();
			_disposableCount = new Dictionary<string, int>();
			_disposableRefreshTime = 1;
			_disposableLimit = 2;

			game.Backgrounded += delegate { OnBackgrounded(); };
			game.Resumed += delegate { OnResumed(); };
		}

		public SoundEffectInstance GetFirstAvailableSoundEffect(string name)
		{
			SoundEffectInstance soundEffectInstance;

			// An idle cached instance is returned and replayed; only a playing one leads to an
			// extra instance.
			if (_instances.TryGetValue(name, out soundEffectInstance))
			{
				if (soundEffectInstance.State == SoundState.Playing)
				{
					if (!_disposableCount.ContainsKey(name))
					{
						_disposableCount[name] = 0;
					}


					if (_disposableCount[name] < _disposableLimit)
					{
						// Example: with 20 cached names, up to 4 extras may exist before this
						// branch stops creating them.
						if (_disposableInstances.Count < _maxSounds - _instances.Count)
						{
							soundEffectInstance = _contentLoader.LoadSound(name).CreateInstance();
							_disposableInstances.Add(soundEffectInstance);
							_disposableCount[name]++;
						}
						else if (_instances.Count >= 18)
						{
							var sound = _instances
								.Where(s => s.Value.State != SoundState.Playing)
								.Select(s => new { Name = s.Key, Value = s.Value })
								.FirstOrDefault();

							if (sound == null)
							{
								sound =
									_instances
										.Select(s => new { Name = s.Key, Value = s.Value })
										.FirstOrDefault();
							}

							sound.Value.Dispose();
							_instances.Remove(sound.Name);

							soundEffectInstance = _contentLoader.LoadSound(name).CreateInstance();
							_disposableInstances.Add(soundEffectInstance);
							_disposableCount[name]++;
						}
					}

			}

			}
			else
			{
				// When the cache is full, an idle cached instance is evicted, or the first one if
				// all are playing, before the new name is cached.
				if (_instances.Count >= _maxSounds)
				{
					var sound = _instances
						.Where(s => s.Value.State != SoundState.Playing)
						.Select(s => new { Name = s.Key, Value = s.Value })
						.FirstOrDefault();
					if (sound == null)
					{
						sound =
							_instances
								.Select(s => new { Name = s.Key, Value = s.Value })
								.FirstOrDefault();
					}
					sound.Value.Dispose();
					_instances.Remove(sound.Name);
				}

				soundEffectInstance = _contentLoader.LoadSound(name).CreateInstance();
				_instances.Add(name, soundEffectInstance);
			}

			// Set future SFX volume
			if (soundEffectInstance != null)
				soundEffectInstance.Volume = DefaultSFXVolume;

			return soundEffectInstance;
		}

		/// <summary>
		/// Skipped while backgrounded or muted. Any exception from loading or playing is swallowed,
		/// so a failing sound does not stop the game.
		/// </summary>
		public void PlaySound(string name)
		{
			if (Backgrounded || _sfxMuted)
				return;

			try
			{
				SoundEffectInstance soundEffectInstance = GetFirstAvailableSoundEffect(name);

				if (soundEffectInstance != null)
					soundEffectInstance.Play();
			}
			catch (Exception)
			{
			}
		}

		public void PlaySound(string name, float volume)
		{
			if (Backgrounded || _sfxMuted)
				return;

			try
			{
				SoundEffectInstance soundEffectInstance = GetFirstAvailableSoundEffect(name);

				if (soundEffectInstance != null)
				{
					soundEffectInstance.Volume = volume;
					soundEffectInstance.Play();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Beyond this horizontal distance from the camera, a sound plays at zero volume.
		/// </summary>
		private static readonly float DistanceCutoff = Screen.Width;

		public void PlaySound(string name, Vector2 position)
		{
			if (Backgrounded || _sfxMuted)
				return;

			try
			{
				var soundEffectInstance = GetFirstAvailableSoundEffect(name);

				if (soundEffectInstance != null)
				{
					float distance = 0;

					// Set the distance based on the side
					if (position.X < _camera.Center.X)
					{
						distance = _camera.Bounds.Left - position.X;
					}
					else
					{
						distance = position.X - _camera.Bounds.Right;
					}

					// Clamp the distance
					if (distance < 0)
					{
						distance = 0;
					}
					else if (distance > DistanceCutoff)
					{
						distance = DistanceCutoff;
					}

					// Example: with a cutoff of 800 and a source 200 beyond the right edge,
					// volPercent is 0.75, which is then scaled by DefaultSFXVolume.
					float volPercent = (DistanceCutoff - distance) / DistanceCutoff;

					soundEffectInstance.Volume = volPercent * DefaultSFXVolume;
					soundEffectInstance.Play();
				}
			}
			catch (Exception)
			{
			}
		}

		public virtual void SetMusic(string name, bool restart = false)
		{
			// An empty name stops playback and turns off repeat, but only once a song has been
			// loaded.
			if (string.IsNullOrEmpty(name) && _music != null)
			{
				_musicName = name;
				MediaPlayer.Stop();
				MediaPlayer.IsRepeating = false;
				return;
			}

			// The same name without restart leaves the current song playing; otherwise the song is
			// reloaded and started again.
			if (restart || _musicName != name)
			{
				_musicName = name;

				MediaPlayer.IsRepeating = true;
				_music = _contentLoader.LoadMusic(name);
				if (_musicMuted)
				{
					MediaPlayer.Volume = 0;
				}
				else
				{
					MediaPlayer.Volume = _musicVolume;
				}
				MediaPlayer.Play(_music);

				// Started and then paused immediately, so the song stays silent until OnResumed
				// plays it.
				if (Backgrounded)
				{
					MediaPlayer.Pause();
				}
			}
		}

		public void StopMusic()
		{
			// Clearing the name keeps OnResumed from restarting the song.
			_musicName = string.Empty;
			if (_music != null)
			{
				MediaPlayer.Stop();
			}
		}

		public void SetMusicVolume(float volume)
		{
			_musicVolume = volume;
			if (!_musicMuted)
			{
				MediaPlayer.Volume = _musicVolume;
			}
		}

		public void SetMusicVolumeToDefault()
		{
			_musicVolume = DefaultMusicVolume;
			if (!_musicMuted)
			{
				MediaPlayer.Volume = _musicVolume;
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Stopped extras are collected first and removed afterwards, because removing from
			// _disposableInstances inside its own foreach would throw.
			foreach (var instance in _disposableInstances)
			{
				if (instance.State != SoundState.Playing)
				{
					_instancesToDispose.Add(instance);
				}
			}

			for (int i = 0; i < _instancesToDispose.Count; i++)
			{
				var item = _instancesToDispose[i];

				_disposableInstances.Remove(item);
				item.Dispose();

				item = null;

			}

			if (_disposableCounter > 0)
			{
				_disposableCounter -= _game.Elapsed;
			}
			else
			{
				_disposableCount.Clear();
				_disposableCounter = _disposableRefreshTime;
			}

			_instancesToDispose.Clear();
		}

		/// <summary>
		/// Disposes both cached and extra instances; the per-name counts are left for Update to
		/// reset.
		/// </summary>
		public void DisposeSounds()
		{
			foreach (var instance in _instances)
			{
				instance.Value.Dispose();
			}

			_instances.Clear();

			foreach (var instance in _disposableInstances)
			{
				instance.Dispose();
			}

			_instancesToDispose.Clear();
			_disposableInstances.Clear();
		}

		public void ToggleMuteSFX()
		{
			_sfxMuted = !_sfxMuted;
		}

		public void ToggleMuteMusic()
		{
			_musicMuted = !_musicMuted;
			// Mute sets MediaPlayer volume to 0 while keeping _musicVolume, so unmuting restores
			// the earlier level.
			if (_musicMuted)
			{
				MediaPlayer.Volume = 0;
			}
			else
			{
				MediaPlayer.Volume = _musicVolume;
			}
		}

		public void MuteSFX()
		{
			_sfxMuted = true;
		}

		public void MuteMusic()
		{
			_musicMuted = true;
			MediaPlayer.Volume = 0;
		}

		public void UnmuteSFX()
		{
			_sfxMuted = false;
		}

		public void UnmuteMusic()
		{
			_musicMuted = false;
			MediaPlayer.Volume = _musicVolume;
		}

		private void OnBackgrounded()
		{
			MediaPlayer.Pause();
			Backgrounded = true;
		}

		private void OnResumed()
		{
			if (_music != null && !string.IsNullOrEmpty(_musicName))
			{
				MediaPlayer.Play(_music);
			}
			Backgrounded = false;
		}

		/// <summary>
		/// Raising a volume also unmutes, while lowering it does not. Steps are 0.1, clamped to the
		/// range 0 to 1.
		/// </summary>
		public virtual void IncreaseDefaultSFXVolume()
		{
			_sfxMuted = false;
			DefaultSFXVolume = MathHelper.Clamp(DefaultSFXVolume + .1f, 0, 1);
		}

		public virtual void DecreaseDefaultSFXVolume()
		{
			DefaultSFXVolume = MathHelper.Clamp(DefaultSFXVolume - .1f, 0, 1);
		}

		public virtual void IncreaseDefaultMusicVolume()
		{
			_musicMuted = false;
			DefaultMusicVolume = MathHelper.Clamp(DefaultMusicVolume + .1f, 0, 1);
			// Pushes the new default to MediaPlayer, since music was just unmuted.
			SetMusicVolumeToDefault();
		}

		public virtual void DecreaseDefaultMusicVolume()
		{
			DefaultMusicVolume = MathHelper.Clamp(DefaultMusicVolume - .1f, 0, 1);
			SetMusicVolumeToDefault();
		}

		public string MusicVolumeString()
		{
			// Shows a value from 0 to 10, so 0.5 becomes 5; rounding absorbs float drift from
			// repeated 0.1 steps.
			return System.Math.Round(DefaultMusicVolume * 10, 0).ToString();
		}

		public string SFXVolumeString()
		{
			return System.Math.Round(DefaultSFXVolume * 10, 0).ToString();
		}

		public bool IsPlaying()
		{
			return MediaPlayer.State == MediaState.Playing;
		}
	}
}
