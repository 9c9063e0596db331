/*
 * Sets up one rendering chain under this object when it wakes. It makes a single screen-sized
 * render texture and collects cameras and image effects from active child objects in hierarchy
 * order. Every entry except the last is pointed at that shared texture, so only the final camera
 * or effect in the list draws to the screen.
 */
using System.Collections.Generic;
using ImageEffects;
using UnityEngine;

public class CameraAndPostProcessHierarchy : MonoBehaviour
{
    private RenderTexture _sharedTexture;
    private List<Behaviour> _renderingEvents;

    public CameraAndPostProcessHierarchy()
    {
    }

    private void Awake()
    {
        const int depth = 24;
        int width = Screen.width;
        int height = Screen.height;
        _sharedTexture = GraphicsWrapper.CreateRenderTexture(width, height, depth);
        _sharedTexture.autoGenerateMips = false;
        _sharedTexture.useMipMap = false;
        _renderingEvents = new List<Behaviour>();
        Behaviour[] behaviours = GetComponentsInChildren<Behaviour>(false);
        for (int i = 0; i < behaviours.Length; i++)
        {
            // Only effects whose direct base class is ImageEffectBase match; a class that derives
            // from a subclass of it is left out of the chain.
            if (behaviours[i] is Camera || behaviours[i].GetType().BaseType == typeof(ImageEffectBase))
            {
                _renderingEvents.Add(behaviours[i]);
            }
        }

        for (int i = 0; i < _renderingEvents.Count; i++)
        {
            bool isLast = i == (_renderingEvents.Count - 1);
            // A null target means the screen, so with three entries the first two write into the
            // shared texture and the third presents the image.
            RenderTexture texture = isLast ? null : _sharedTexture;
            if (_renderingEvents[i] is Camera)
            {
                (_renderingEvents[i] as Camera).targetTexture = texture;
            }
            else if (_renderingEvents[i] is ImageEffectBase)
            {
                (_renderingEvents[i] as ImageEffectBase).TargetTexture = texture;
            }
        }
    }
}
