namespace PelroTix.UI
{
    using PelroTix.Persistence;
    using System;
    using System.IO;
    using UnityEngine;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A screen that lets the user type a file name to save a True Target measurement under. 
    /// </summary>
    public class SaveMeasurementScreen : Slide
    {
        /// <summary>
        /// The displayed measurement results.
        /// </summary>
        public MeasurementScreen measurementScreen;

        /// <summary>
        /// Saving is done upon clicking this button.
        /// </summary>
        [Header("Screen")]
        public Button saveButton;

        /// <summary>
        /// The entered file name.
        /// </summary>
        String fileName;

        /// <summary>
        /// Get notifications when an entered text changes to check whether it's valid.
        /// </summary>
        /// <param name="newText">New contents of the input field.</param>
        public void OnTextChange(string newText)
        {
            using (new Tracer.Function())
            {
                fileName = newText;
                // An empty name would produce a file called only ".mbm", so saving stays disabled
                // until at least one character is typed.
                saveButton.interactable = fileName.Length != 0;
            }
        }

        /// <summary>
        /// Save the measurement and return to the previous screen when the button was pressed.
        /// </summary>
        public void OnSave()
        {
            using (new Tracer.Function())
            {
                // This screen has to be opened from a ResultsScreen, otherwise the cast throws.
                ResultsScreen results = (ResultsScreen)previousScreen;
                // The path is stored relative to the persistent data folder, and the same relative
                // path is combined with that folder when saving.
                results.SaveFilePath = $"{fileName}.mbm";
                MeasurementFile.Save(measurementScreen.roomCurves, Path.Combine(Application.persistentDataPath, results.SaveFilePath));
                OnBack();
            }
        }

        /// <summary>
        /// Unity does nothing special for intro.
        /// </summary>
        internal override void OnSlideIn()
        {
            using (new Tracer.Function())
            {
            }
        }

        /// <summary>
        /// Unity does nothing for outro.
        /// </summary>
        internal override void OnSlideOut()
        {
            using (new Tracer.Function())
            {
            }
        }
    }
}
