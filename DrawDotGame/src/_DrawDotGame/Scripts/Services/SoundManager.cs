using Game.Scripts.UnityExtentions;
using UnityEngine;

namespace _DrawDotGame.Scripts.Services
{
    /// <summary>
    /// The one sound player of the run: the first one made stays across scenes, later copies remove themselves.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public enum PlayingState
        {
            None,
            Stopped,
            Playing,
            Paused,
        }

        private const string MUSIC_OFF_KEY = "MusicOff";
        private const string VIBRATE_OFF_KEY = "VibrateOff";

        public static SoundManager Instance { get; private set; }

        public AudioClip win;
        public AudioClip gameOver;
        public AudioClip coin;
        public AudioClip button;
        public AudioClip ping;
        public AudioClip background;

        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private AudioSource _soundSource;

        /// <summary>
        /// None while there is no music source to play on.
        /// </summary>
        public PlayingState MusicState { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            MusicState = _musicSource != null ? PlayingState.Stopped : PlayingState.None;
        }

        public bool IsMusicOff() => PlayerPrefsEx.GetBool(MUSIC_OFF_KEY);

        public bool IsVibrateOff() => PlayerPrefsEx.GetBool(VIBRATE_OFF_KEY);

        /// <param name="stopPrevious">Whether the sound cuts off the one the source is playing.</param>
        /// <param name="oneShot">Whether the sound plays over the others instead of as the source's own clip.</param>
        /// <param name="volumeScale">The volume of a one-shot sound.</param>
        public void PlaySound(AudioClip clip, bool stopPrevious = true, bool oneShot = false, float volumeScale = 1f)
        {
            if (stopPrevious)
            {
                _soundSource.Stop();
            }

            if (oneShot)
            {
                _soundSource.PlayOneShot(clip, volumeScale);
                return;
            }

            _soundSource.clip = clip;
            _soundSource.Play();
        }

        public void PlayMusic(AudioClip music)
        {
            _musicSource.clip = music;
            _musicSource.loop = true;
            _musicSource.Play();
            MusicState = PlayingState.Playing;
        }

        public void PauseMusic()
        {
            if (MusicState != PlayingState.Playing)
            {
                return;
            }

            _musicSource.Pause();
            MusicState = PlayingState.Paused;
        }

        public void ResumeMusic()
        {
            if (MusicState != PlayingState.Paused)
            {
                return;
            }

            _musicSource.UnPause();
            MusicState = PlayingState.Playing;
        }
    }
}
