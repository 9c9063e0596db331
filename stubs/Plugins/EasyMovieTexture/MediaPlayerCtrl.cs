// Stand-in for EasyMovieTexture's MediaPlayerCtrl: a player with no video to decode, so a started movie ends on the next frame.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();
    public delegate void VideoFirstFrameReady();

    public VideoEnd OnEnd;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    private bool _playing;

    public void Play()
    {
        _playing = true;
    }

    public void Pause()
    {
        _playing = false;
    }

    public void Stop()
    {
        _playing = false;
    }

    public void SeekTo(int seekPosition)
    {
    }

    public void SetVolume(float volume)
    {
    }

    private void Update()
    {
        if (!_playing)
            return;
        _playing = false;
        if (OnEnd != null)
            OnEnd();
    }
}
