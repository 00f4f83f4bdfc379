/*
 * Plays looping background music in two player slots, plus a separate one-shot vocal track. Change
 * is the entry point. A track id loads version 1 of that track into slot 0 and fades it in.
 * Negative op codes stop, pause, resume or reapply volume, or evolve: evolve loads version 2 into
 * slot 1 in step with slot 0, cross-fades to it, then drops slot 0. One fade Animation is kept in
 * fade, and it is cancelled before another is created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EMMA
{
	class MusicManager
	{
		/// <summary>
		/// Values are negative so Change can tell them from track ids; any other int, negative or
		/// not, is treated as a track id.
		/// </summary>
		public enum OpCode : int
		{
			STOP = -1,
			EVOLVE = -2,
			PAUSE = -3,
			RESUME = -4,
			VOLUME = -5
		}
		/// <summary>
		/// Null when no track is loaded; it is set before loading because startVersion builds the
		/// file name from it.
		/// </summary>
		protected int? currentID;
		protected Game game;
		/// <summary>
		/// Slot 0 holds version 1 of the track and slot 1 holds version 2; an empty slot is null.
		/// </summary>
		protected MediaPlayer[] players;
		private MediaPlayer vocalPlayer;
		private Animation fade;
		public MediaPlayer VocalPlayer { get { return vocalPlayer; } }
		public MusicManager(Game game)
		{
			this.game = game;
			players = new MediaPlayer[2];
		}
		/// <summary>
		/// Returns the new player's Duration when a track is started or evolved, and 0 for the
		/// other codes or when loading fails.
		/// </summary>
		public int Change(int id)
		{
			switch ((OpCode)id)
			{
				case OpCode.STOP:
					stop();
					break;
				case OpCode.EVOLVE:
					return evolve();
				case OpCode.PAUSE:
					pause();
					break;
				case OpCode.RESUME:
					resume();
					break;
				case OpCode.VOLUME:
					volume();
					break;
				default:
					return start(id);
			}
			return 0;
		}
		protected int start(int id)
		{
			// A fade still running (a stop's fade-out) would otherwise act on the new track.
			cancelFade();
			// Replacing a track is immediate: the old players are disposed without any fade.
			if (currentID != null)
			{
				HardStop();
			}
			currentID = id;
			try
			{
				startVersion(1);
				return players[0].Duration;
			}
			// Si la bande son n'existe pas, ignorer la requête
			catch (ContentLoadException)
			{
				// Clearing the id leaves no music playing, since the previous track was already
				// stopped above.
				currentID = null;
			}
			return 0;
		}
		private void startVersion(short version)
		{
			// Load music
			players[version - 1] = Utils.MediaPlayer(game, "music", "boucle" + currentID + "_v" + version + ".mp3");
			players[version - 1].Looping = true;

			// Init player properties
			updateVolumeFor(players[version - 1], 0);
			// Version 2 seeks to version 1's position so both loops stay aligned for the
			// cross-fade; version 1 instead gets a fade-in from 0 to 1.
			if (version > 1 && players[version - 2] != null)
			{
				players[version - 1].SeekTo(players[version - 2].CurrentPosition);
			}
			else if (version <= 1)
			{
				fade = new Animation(
					game,
					updateIncFade,
					new LinearInterpolator(0, 1, 6000)
				);
			}
			players[version - 1].Start();
		}
		private int evolve()
		{
			if (currentID != null)
			{
				// Drops a version 2 left by an earlier evolve before loading it again.
				hardStop(1);
				cancelFade();
				try
				{
					startVersion(2);
					// The value falls from 1 to 0, and crossFadeUpdate gives slot 0 that value and
					// slot 1 its complement, so at 0.25 slot 0 plays at 0.25 and slot 1 at 0.75.
					fade = new Animation(
						game,
						crossFadeUpdate,
						new LinearInterpolator(1, 0, 6000)
					);
					return players[1].Duration;
				}
				// Si la bande son n'existe pas, ignorer la requête
				catch (ContentLoadException)
				{
					// A missing version 2 fades out the current track instead.
					stop();
				}
			}
			return 0;
		}
		public void HardStop()
		{
			hardStop(0);
			hardStop(1);
			currentID = null;
		}
		protected void hardStop(short slot)
		{
			if (exists(slot))
			{
				if (isPlaying(slot))
				{
					players[slot].Stop();
				}
				players[slot].Dispose();
				players[slot] = null;
			}
		}
		protected void stop()
		{
			cancelFade();
			fade = new Animation(
				game,
				updateStopFade,
				new LinearInterpolator(1, 0, 6000)
			);
		}
		private void pause()
		{
			for (short i = 0; i < 2; ++i)
			{
				if (isPlaying(i))
				{
					players[i].Pause();
				}
			}
		}
		private void resume()
		{
			for (short i = 0; i < 2; ++i)
			{
				if (exists(i))
				{
					players[i].Resume();
				}

			}
		}
		private void crossFadeUpdate(float value, bool isDone)
		{
			for (short i = 0; i < 2; ++i)
			{
				if (isPlaying(i))
				{
					updateVolumeFor(i, i == 0 ? value : 1 - value);
				}
			}
			if (isDone)
			{
				// Once slot 1 is fully up, slot 0 is released, so later pause, resume and volume
				// calls reach only slot 1.
				hardStop(0);
			}
		}
		private void updateIncFade(float value, bool isDone)
		{
			// The fade can still report after its player was disposed, hence the null check.
			if (players[0] != null)
			{
				updateVolumeFor(0, value);
			}
		}
		protected void updateStopFade(float value, bool isDone)
		{
			for (short i = 0; i < 2; ++i)
			{
				updateVolumeFor(i, value);
			}
			if (isDone)
			{
				// HardStop also clears currentID, so evolve does nothing until a new track is
				// started.
				HardStop();
			}
		}
		protected void cancelFade()
		{
			if (fade != null)
			{
				fade.Cancel();
				fade = null;
			}
		}
		protected bool exists(short slot)
		{
			return players[slot] != null;
		}
		protected bool isPlaying(short slot)
		{
			return exists(slot) && players[slot].IsPlaying;
		}
		/// <summary>
		/// Sets every loaded player to full volume, or to 0 when music is off, even in the middle
		/// of a fade.
		/// </summary>
		private void volume()
		{
			for (short i = 0; i < 2; ++i)
			{
				if (exists(i))
				{
					updateVolumeFor(i, getVolumeValue(1));
				}
			}
		}
		protected void updateVolumeFor(short slot, float value)
		{
			if (exists(slot))
			{
				updateVolumeFor(players[slot], value);
			}
		}
		protected void updateVolumeFor(MediaPlayer player, float value)
		{
			player.Volume = getVolumeValue(value);
		}
		protected float getVolumeValue(float value)
		{
			// With music disabled, every volume becomes 0, but playback and fades keep running.
			if (!Configuration.Music)
			{
				return 0;
			}
			return value;
		}
		public void PlayVocal(string id)
		{
			// Only one vocal player is kept; the previous one is stopped and disposed first.
			DisposeOfVocalPlayer();
			vocalPlayer = Utils.MediaPlayer(game, "vocal", Configuration.CurrentLanguage, string.Format("{0}.mp3", id));
			// Ne pas répéter les paroles
			vocalPlayer.Looping = false;
		}
		public void DisposeOfVocalPlayer()
		{
			if (vocalPlayer != null)
			{
				vocalPlayer.Stop();
				vocalPlayer.Dispose();
				vocalPlayer = null;
			}
		}
		/// <summary>
		/// The vocal properties read 0 or false when no vocal is loaded.
		/// </summary>
		public int VocalDuration
		{
			get { return vocalPlayer == null ? 0 : vocalPlayer.Duration; }
		}
		public int VocalPosition
		{
			get { return vocalPlayer == null ? 0 : vocalPlayer.CurrentPosition; }
		}
		public bool VocalIsPlaying
		{
			get { return vocalPlayer == null ? false : vocalPlayer.IsPlaying; }
		}
	}
}
