// Stand-in for EasyMovieTexture's MediaPlayerCtrl: a player with no video to decode, so a started movie ends on the next frame.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE
    {
        NOT_READY,
        READY,
        END,
        PLAYING,
        PAUSED,
        STOPPED,
        ERROR
    }

    public delegate void VideoEnd();
    public delegate void VideoFirstFrameReady();

    public VideoEnd OnEnd;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    private MEDIAPLAYER_STATE _state = MEDIAPLAYER_STATE.NOT_READY;
    private int _seekPosition;
    private float _volume = 1f;

    public MEDIAPLAYER_STATE GetCurrentState()
    {
        return _state;
    }

    public int GetSeekPosition()
    {
        return _seekPosition;
    }

    public float GetVolume()
    {
        return _volume;
    }

    public void Play()
    {
        _state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        if (_state == MEDIAPLAYER_STATE.PLAYING)
            _state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop()
    {
        _state = MEDIAPLAYER_STATE.STOPPED;
        _seekPosition = 0;
    }

    public void SeekTo(int seekPosition)
    {
        _seekPosition = seekPosition;
    }

    public void SetVolume(float volume)
    {
        _volume = volume;
    }

    private void Update()
    {
        if (_state != MEDIAPLAYER_STATE.PLAYING)
            return;
        _state = MEDIAPLAYER_STATE.END;
        if (OnEnd != null)
            OnEnd();
    }
}
