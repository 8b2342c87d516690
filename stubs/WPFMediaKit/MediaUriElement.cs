// Stand-in for the WPFMediaKit package (not served by the NuGet registry here): a plain stand-in
// for its DirectShow video renderer that decodes and draws nothing. Play with a Source marks it
// playing and raises MediaOpened, Stop stops it, Close stops it and raises MediaClosed.
using System;
using System.Windows;
using System.Windows.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class MediaSeekingPlayer
    {
        /// <summary>再生位置が変わったとき</summary>
        public event EventHandler MediaPositionChanged;

        protected void OnMediaPositionChanged()
        {
            MediaPositionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MediaUriPlayer : MediaSeekingPlayer
    {
        private long _mediaPosition;

        /// <summary>再生位置 (100 ns 単位)</summary>
        public long MediaPosition
        {
            get { return _mediaPosition; }
            set
            {
                _mediaPosition = value;
                OnMediaPositionChanged();
            }
        }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    public class MediaUriElement : FrameworkElement
    {
        private readonly MediaUriPlayer _player = new MediaUriPlayer();

        public event EventHandler MediaOpened;
        public event EventHandler MediaEnded;
        public event EventHandler MediaClosed;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public MediaUriPlayer MediaUriPlayer
        {
            get { return _player; }
        }

        public Uri Source { get; set; }
        public MediaState LoadedBehavior { get; set; }
        public double Volume { get; set; }
        public bool IsPlaying { get; private set; }

        /// <summary>再生位置 (100 ns 単位)</summary>
        public long MediaPosition
        {
            get { return _player.MediaPosition; }
            set { _player.MediaPosition = value; }
        }

        /// <summary>長さ (100 ns 単位)。映像を読まないので 0</summary>
        public long MediaDuration { get; private set; }

        public void Play()
        {
            if (Source == null)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs("Source is not set"));
                return;
            }
            IsPlaying = true;
            MediaOpened?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Close()
        {
            IsPlaying = false;
            MediaClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
