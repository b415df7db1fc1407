// Stand-in for UnityEngine.ResourceManagement.ResourceProviders.SceneInstance: the scene an Addressables scene load built, and its activation.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        readonly Activation activation;

        internal SceneInstance(Scene scene, bool activated)
        {
            Scene = scene;
            activation = new Activation();
            if (activated) activation.Complete();
        }

        public Scene Scene { get; }

        /// <summary>The scene is built when the load completes; activating it finishes on the next frame, or at once if it is already active.</summary>
        public UnityEngine.AsyncOperation ActivateAsync()
        {
            if (activation == null) return null;
            if (!activation.started)
            {
                activation.started = true;
                var pending = activation;
                Host.NextFrame(pending.Complete);
            }
            return activation.operation;
        }

        sealed class Activation
        {
            public readonly UnityEngine.AsyncOperation operation = new UnityEngine.AsyncOperation();
            public bool started;

            public void Complete()
            {
                started = true;
                if (!operation.isDone) operation.Complete();
            }
        }
    }
}
