// Stand-in for AVPro Video's MediaPlayer: keeps the playing state the project asks about and
// logs what it would show; it draws nothing.
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL }

    public interface IMediaControl
    {
        bool IsPlaying();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        private bool _playing;
        private string _path;
        public IMediaControl Control => this;
        public bool IsPlaying() => _playing;

        /// <summary>A missing file is logged as an error and nothing opens.</summary>
        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            if (!File.Exists(path))
            {
                Debug.LogError($"MediaPlayer: file not found {path}");
                return false;
            }
            _path = path;
            Debug.Log($"MediaPlayer: opened {path}");
            if (autoPlay) Play();
            return true;
        }

        public void Play()
        {
            if (_path == null) return;
            _playing = true;
            Debug.Log("MediaPlayer: playing");
        }

        public void Pause()
        {
            _playing = false;
            Debug.Log("MediaPlayer: paused");
        }

        public void Rewind(bool pause)
        {
            if (pause) Pause();
            Debug.Log("MediaPlayer: rewound");
        }
    }
}
