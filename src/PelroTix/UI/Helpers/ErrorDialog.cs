namespace PelroTix.UI.Helpers
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// Displays popup problems or confirmation panels.
    /// </summary>
    public class ErrorDialog : MonoBehaviour
    {
        /// <summary>
        /// Diffierentiates the currently shown panel.
        /// </summary>
        enum PanelType
        {
            OK,
            YesNo
        }

        /// <summary>
        /// The displayed error message or question.
        /// </summary>
        [Tooltip("The displayed error message or question.")]
        public Text message;

        /// <summary>
        /// The OK button's container displayed for messages.
        /// </summary>
        [Tooltip("The OK button's container displayed for messages.")]
        public GameObject ok;

        /// <summary>
        /// The yes/no buttons' container displayed for questions.
        /// </summary>
        [Tooltip("The yes/no buttons' container displayed for questions.")]
        public GameObject yesNo;

        /// <summary>
        /// What to do upon clicking yes.
        /// </summary>
        Action continuation;

        /// <summary>
        /// Run continuation after confirming.
        /// </summary>
        public void OnYes()
        {
            // The stored continuation stays in place after running, until the next Question
            // replaces it.
            continuation?.Invoke();
        }

        /// <summary>
        /// Display an OK-only panel with a message.
        /// </summary>
        /// <param name="message">Displayed error message.</param>
        public void Error(String message)
        {
            using (new Tracer.Function())
            {
                Display(PanelType.OK, message);
            }
        }

        /// <summary>
        /// Display a yes-no confirmation panel with a message.
        /// </summary>
        /// <param name="message">Displayed question to the user.</param>
        /// <param name="continuation">What to do if yes was selected.</param>
        public void Question(String message, Action continuation)
        {
            using (new Tracer.Function())
            {
                // Only Question sets the continuation; Error leaves the one from the last question
                // unchanged.
                this.continuation = continuation;
                Display(PanelType.YesNo, message);
            }
        }

        /// <summary>
        /// Display a panel of the queried type.
        /// </summary>
        /// <remarks>Call <see cref="Error(String)"/> or <see cref="Question(String, Action)"/> instead!</remarks>
        /// <param name="type">The required panel.</param>
        /// <param name="message">Displayed message.</param>
        void Display(PanelType type, String message)
        {
            using (new Tracer.Function())
            {
                this.message.text = message;
                ok.SetActive(type == PanelType.OK);
                yesNo.SetActive(type == PanelType.YesNo);
                // The dialog enables itself, so it can stay inactive until an error or question is
                // shown.
                gameObject.SetActive(true);
            }
        }
    }
}
