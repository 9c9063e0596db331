// Stand-in for the engine's UnityEngine.UI.CanvasUpdateRegistry: runs the queued layout and graphic rebuilds when canvases update.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class CanvasUpdateRegistry
    {
        private static CanvasUpdateRegistry s_Instance;

        private readonly List<ICanvasElement> _layoutRebuildQueue = new List<ICanvasElement>();
        private readonly List<ICanvasElement> _graphicRebuildQueue = new List<ICanvasElement>();
        private bool _performingLayoutUpdate;
        private bool _performingGraphicUpdate;
        private int _queuedFrame = -1;

        protected CanvasUpdateRegistry()
        {
            Canvas.willRenderCanvases += PerformUpdate;
        }

        public static CanvasUpdateRegistry instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CanvasUpdateRegistry();
                }
                return s_Instance;
            }
        }

        private static bool IsAlive(ICanvasElement element)
        {
            Object obj = element as Object;
            if ((object)obj != null)
            {
                return obj != null;
            }
            return element != null && !element.IsDestroyed();
        }

        // The engine updates canvases once a frame after LateUpdate; here the update is queued to the start of the next frame.
        private void QueueUpdate()
        {
            if (_queuedFrame == Time.frameCount || _queuedFrame + 1 == Time.frameCount)
            {
                return;
            }
            _queuedFrame = Time.frameCount;
            EngineLoop.AddPoller(() =>
            {
                _queuedFrame = -1;
                PerformUpdate();
                return true;
            });
        }

        private static void Rebuild(ICanvasElement element, CanvasUpdate update)
        {
            try
            {
                element.Rebuild(update);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void PerformUpdate()
        {
            _performingLayoutUpdate = true;
            List<ICanvasElement> layout = new List<ICanvasElement>(_layoutRebuildQueue);
            _layoutRebuildQueue.Clear();
            layout.Sort((a, b) => ParentCount(a.transform).CompareTo(ParentCount(b.transform)));
            for (int i = 0; i <= (int)CanvasUpdate.PostLayout; i++)
            {
                for (int j = 0; j < layout.Count; j++)
                {
                    if (IsAlive(layout[j]))
                    {
                        Rebuild(layout[j], (CanvasUpdate)i);
                    }
                }
            }
            for (int j = 0; j < layout.Count; j++)
            {
                if (IsAlive(layout[j]))
                {
                    layout[j].LayoutComplete();
                }
            }
            _performingLayoutUpdate = false;

            // In this stub no clipping pass runs here, unlike Unity, which culls the registered
            // clippers between the layout pass and the graphic pass.
            _performingGraphicUpdate = true;
            List<ICanvasElement> graphics = new List<ICanvasElement>(_graphicRebuildQueue);
            _graphicRebuildQueue.Clear();
            for (int i = (int)CanvasUpdate.PreRender; i < (int)CanvasUpdate.MaxUpdateValue; i++)
            {
                for (int j = 0; j < graphics.Count; j++)
                {
                    if (IsAlive(graphics[j]))
                    {
                        Rebuild(graphics[j], (CanvasUpdate)i);
                    }
                }
            }
            for (int j = 0; j < graphics.Count; j++)
            {
                if (IsAlive(graphics[j]))
                {
                    graphics[j].GraphicUpdateComplete();
                }
            }
            _performingGraphicUpdate = false;
        }

        private static int ParentCount(Transform child)
        {
            int count = 0;
            for (Transform t = child == null ? null : child.parent; t != null; t = t.parent)
            {
                count++;
            }
            return count;
        }

        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element)
        {
            TryRegisterCanvasElementForLayoutRebuild(element);
        }

        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element)
        {
            if (instance._performingLayoutUpdate || instance._layoutRebuildQueue.Contains(element))
            {
                return false;
            }
            instance._layoutRebuildQueue.Add(element);
            instance.QueueUpdate();
            return true;
        }

        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element)
        {
            TryRegisterCanvasElementForGraphicRebuild(element);
        }

        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element)
        {
            // While a graphic update runs, this stub returns false without a message, unlike
            // Unity, which also logs an error.
            if (instance._performingGraphicUpdate || instance._graphicRebuildQueue.Contains(element))
            {
                return false;
            }
            instance._graphicRebuildQueue.Add(element);
            instance.QueueUpdate();
            return true;
        }

        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
        {
            instance._layoutRebuildQueue.Remove(element);
            instance._graphicRebuildQueue.Remove(element);
        }

        public static bool IsRebuildingLayout()
        {
            return instance._performingLayoutUpdate;
        }
    }
}
