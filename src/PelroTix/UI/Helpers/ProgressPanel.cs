using System;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

using LorbeRen.Unity;

using PelroTix.Persistence;

using Locale = PelroTix.Language.Locale;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// UI element that shows an animating progress text.
    /// </summary>
    public class ProgressPanel : MonoBehaviour
    {
        /// <summary>
        /// The progress text.
        /// </summary>
        public string progressText;

        /// <summary>
        /// Field to output the progress text into.
        /// </summary>
        public Text progressOutput;

        /// <summary>
        /// An async action to perform showing progress.
        /// </summary>
        Task task;

        /// <summary>
        /// An action to perform when task has finished.
        /// </summary>
        Action doAfter;

        /// <summary>
        /// Performs an action within the progress panel.
        /// </summary>
        /// <param name="action">Action to perform.</param>
        public void Do(Action action)
        {
            using var tracer = new Tracer.Function();

            // Only one task runs at a time, and further calls are ignored while one is pending.
            if (task != null) return;

            // The action runs on a thread-pool thread, so it should not touch Unity objects.
            // Update picks up the result on the main thread.
            task = new Task(action);
            task.Start();

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Performs an action within the progress panel.
        /// </summary>
        /// <param name="action">Action to perform.</param>
        /// <param name="after">
        /// Action to perform after <paramref name="action"/> has completed on the main thread.
        /// </param>
        public void Do(Action action, Action after)
        {
            using var tracer = new Tracer.Function();

            if (task != null) return;
            doAfter = after;
            Do(action);
        }

        /// <summary>
        /// Sets the progress text manually and shows the panel sans animation.
        /// </summary>
        /// <param name="text">Progress text to show.</param>
        public void Show(string text)
        {
            using var tracer = new Tracer.Function();

            progressOutput.text = text;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the panel.
        /// </summary>
        public void Hide()
        {
            using var tracer = new Tracer.Function();

            gameObject.SetActive(false);
        }

        void Update()
        {
            if (task == null) return;

            if (task.IsCompleted)
            {
                // A failure of the task and a failure of the follow-up both lead to one error
                // message for the user.
                bool error = false;

                if (task.Exception != null)
                {
                    Debug.LogError(task.Exception);
                    Tracer.LogException("A running progress has thrown an exception.", task.Exception);
                    ErrorHandling.DumpException(task.Exception);
                    error = true;
                }

                // Cleared before the follow-up runs, so a follow-up that calls Do again can start
                // a new task.
                task = null;

                try
                {
                    // The follow-up runs on the main thread even when the task failed.
                    doAfter?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Tracer.LogException("An after-progress event has thrown an exception.", e);
                    ErrorHandling.DumpException(e);
                    error = true;
                }

                // Cleared after running so the next Do without a follow-up does not repeat it.
                doAfter = null;

                if (error)
                    Slideshow.Instance.Error(Locale.Active.ProcessError);

                Hide();
            }

            // Copies the text each frame because the background task changes progressText but must
            // not touch the UI.
            progressOutput.text = progressText;
        }
    }
}
