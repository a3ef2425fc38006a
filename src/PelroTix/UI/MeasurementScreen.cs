using System;
using System.Linq;
using PelroTix.Language;
using Cavern;
using Cavern.Channels;
using Cavern.QuickEQ.Equalization;
using Cavern.Utilities;
using UnityEngine;
using UnityEngine.UI;
using LorbeRen.Unity;
using static LorbeRen.Unity.Tracer;
using PelroTix.Consts;
using PelroTix.Models;
using PelroTix.Persistence;
using PelroTix.UI.Helpers;

namespace PelroTix.UI
{
    /// <summary>
    /// Controls the spectrum analyzer.
    /// </summary>
    public class MeasurementScreen : RTAScreen
    {
        /// <summary>
        /// Login screen to fetch user authentication data from.
        /// </summary>
        [Header("Navigation (cont.)")]
        [Tooltip("Login screen to fetch user authentication data from.")]
        public LoginScreen loginScreen;
        /// <summary>
        /// The screen to open when all measurements were made and processed.
        /// </summary>
        [Tooltip("The screen to open when all measurements were made and processed.")]
        public ResultsScreen resultsScreen;
        /// <summary>
        /// Displays the progress of the result generation on the server.
        /// </summary>
        [Tooltip("Displays the progress of the result generation on the server.")]
        public ProgressPanel progress;

        /// <summary>
        /// Shows an animation while performing long processes.
        /// </summary>
        [Tooltip("Shows an animation while performing long processes.")]
        public GameObject magic;
        /// <summary>
        /// The reference measurement channels.
        /// </summary>
        [NonSerialized]
        public ReferenceChannel[] channels;
        /// <summary>
        /// True from OnAveragingStarted until a result or a failure arrives; OnBack uses it to stop
        /// a measurement instead of navigating.
        /// </summary>
        private bool measuring;
        /// <summary>
        /// A running average of intermediate frames; it is reset at every channel change and every
        /// measurement start.
        /// </summary>
        private readonly InfiniteAverage settler = new InfiniteAverage();
        /// <summary>
        /// Captured only on the first slide-in, because later slide-ins would otherwise store
        /// backgroundBase as the original.
        /// </summary>
        private Sprite originalBackground;

        /// <summary>
        /// These are the final output of the server.
        /// </summary>
        public TargetCurveGenerator[] roomCurves;

        // Back-end joint operation

        /// <summary>
        /// Remeasure a channel.
        /// </summary>
        /// <param name="channel">The channel to remeasure.</param>
        public void Remeasure(ReferenceChannel channel)
        {
            using Function f = new Function(channel);
            Slideshow.Instance.NextSlide(this, true);
            // The channels array is passed by ref and may be replaced.
            measurement.Remeasure(roomCurves, ref channels, channel);
            // Refreshes the page and background for the channel now selected.
            OnNextChannel();
        }

        // User input

        /// <summary>
        /// Commands the analyzer to start measuring.
        /// </summary>
        [Header("Screen")]
        public GameObject startMeasurement;
        /// <summary>
        /// Shows the progress of the whole measurement process.
        /// </summary>
        public ProgressIndicator indicator;
        /// <summary>
        /// Called when the measurement should be started.
        /// </summary>
        public void OnStartMeasurement()
        {
            using Function f = new Function();
            // Hidden so it cannot be pressed again during the countdown or the measurement.
            startMeasurement.SetActive(false);
            if (measurementDelay.isOn)
            {
                // 4.99 rather than 5 because the countdown shows (int)(startIn + 1): it starts at
                // 5, not 6, and then counts 5, 4, 3, 2, 1.
                startIn = 4.99f;
                Tracer.LogInfo("Delay is enabled.");
            }
            else StartMeasurement();
        }

        /// <summary>
        /// Commands the analyzer to stop measuring.
        /// </summary>
        public void OnStopMeasurement()
        {
            using Function f = new Function();
            // Cleared so no stale seconds stay on screen after stopping.
            timer.text = string.Empty;
            averager.StopAveraging();
        }

        /// <summary>
        /// Called when finished measuring a channel.
        /// </summary>
        public void OnContinue()
        {
            using Function f = new Function();
            SetUIState(false);
            // When every channel is stored, SaveFilePath is cleared so the results screen treats
            // this as a new, unsaved measurement.
            if (measurement.Done) // All channels done
            {
                resultsScreen.SaveFilePath = null;
                ShowResults();
            }
            else OnNextChannel();
        }

        /// <summary>
        /// Reset the progress bar and start remeasuring the channel.
        /// </summary>
        public void OnRetry()
        {
            using Function f = new Function();
            SetUIState(false);
            // The return value is ignored; the current channel is measured again either way.
            measurement.Forget(channels);
            OnNextChannel();
            // The page and background are set up for the channel before starting, and
            // OnStartMeasurement still honours the delay toggle.
            OnStartMeasurement();
        }

        /// <inheritdoc/>
        public override void OnBack()
        {
            using Function f = new Function();
            // Order on back: first stop a running measurement, otherwise step back one stored
            // measurement, and leave the screen only when there is nothing to forget.
            SetUIState(false);
            if (measuring)
                OnStopMeasurement();
            else if (measurement.Forget(channels))
                OnNextChannel();
            else base.OnBack();
        }

        /// <summary>
        /// The panel containing the entirety of the "Measurement Starts in" dialog.
        /// </summary>
        [Tooltip("The panel containing the entirety of the \"Measurement Starts in\" dialog.")]
        public GameObject startsIn;
        /// <summary>
        /// A single number telling how many seconds are remaining until the measurement.
        /// </summary>
        [Tooltip("A single number telling how many seconds are remaining until the measurement.")]
        public Text countdown;
        /// <summary>
        /// Title of the page to be set to the actual measurement state.
        /// </summary>
        [Tooltip("Title of the page to be set to the actual measurement state.")]
        public Text title;
        /// <summary>
        /// The currently measured channel's name is always displayed, here.
        /// </summary>
        [Tooltip("The currently measured channel's name is always displayed, here.")]
        public Text channelName;
        /// <summary>
        /// Displays the remaining seconds from the measurement.
        /// </summary>
        [Tooltip("Displays the remaining seconds from the measurement.")]
        public Text timer;
        /// <summary>
        /// Wait 5 seconds before starting a measurement.
        /// </summary>
        [Tooltip("Wait 5 seconds before starting a measurement.")]
        public Toggle measurementDelay;
        /// <summary>
        /// Throw away the measurement (hidden when measuring).
        /// </summary>
        [Tooltip("Throw away the measurement (hidden when measuring).")]
        public Button redoMeasurement;
        /// <summary>
        /// The rounded progressive background.
        /// </summary>
        public Image background;
        /// <summary>
        /// A version of the background texture that can be tinted in any color.
        /// </summary>
        [Tooltip("A version of the background texture that can be tinted in any color.")]
        public Sprite backgroundBase;
        /// <summary>
        /// Background color when measuring nearfield pink noise.
        /// </summary>
        [Tooltip("Background color when measuring nearfield pink noise.")]
        public Color backgroundNearField;
        /// <summary>
        /// Background color when measuring main listening position pink noise.
        /// </summary>
        [Tooltip("Background color when measuring main listening position pink noise.")]
        public Color backgroundMLP;
        /// <summary>
        /// Background color when enough pink noise was recorded.
        /// </summary>
        [Tooltip("Background color when enough pink noise was recorded.")]
        public Color backgroundReady;
        /// <summary>
        /// Seconds left in the start countdown; any positive value means a countdown is running.
        /// </summary>
        private float startIn;
        public RectTransform afterChannelPanel;
        /// <summary>
        /// Written by ProcessChannels inside the progress task and read in its completion callback.
        /// </summary>
        private UserHandlingResult canSlide;
        /// <summary>
        /// Recreated on every slide-in.
        /// </summary>
        private RecoverableMeasurement measurement;

        // Natural operation

        // Initializes UI components.
        internal override void OnSlideIn()
        {
            using Function f = new Function();
            base.OnSlideIn();

            // Only the first slide-in records the original sprite.
            if (originalBackground == null)
                originalBackground = background.sprite;
            background.sprite = backgroundBase;
            timer.text = string.Empty;

            // A preset channel array is kept; otherwise the layout saved in preferences supplies
            // it.
            if (channels == null)
                channels = LayoutExtensions.GetLayoutByName(PlayerPrefs.GetString(PlayerPrefConsts.layoutName, string.Empty)).Channels;
            // A new state object is created on each entry; any status other than NoRecovery is
            // reported to the user.
            measurement = new RecoverableMeasurement(channels.Length, false);
            if (measurement.Status != RecoverableMeasurement.RecoveryStatus.NoRecovery)
                Slideshow.Instance.Error(measurement.StatusText);
            // Called after recovery so the page starts at whichever channel the measurement state
            // points to.
            OnNextChannel();
            measurementDelay.isOn = PlayerPrefs.GetInt(PlayerPrefConsts.measurementDelayName, PlayerPrefConsts.measurementDelayDefault) != 0;
        }

        // Push preferences out.
        internal override void OnSlideOut()
        {
            using Function f = new Function();
            // Color.white removes the measurement tint from the restored sprite.
            background.sprite = originalBackground;
            background.color = Color.white;
            averager.enabled = false;
            // Cancelled so a pending countdown cannot start a measurement after leaving the
            // screen.
            startIn = 0;
            startsIn.SetActive(false);
            measurement.Cleanup();
            // PlayerPrefs are flushed only when the delay setting actually changed.
            if (PlayerPrefConsts.UpdateIfChanged(PlayerPrefConsts.measurementDelayName, measurementDelay.isOn ? 1 : 0, PlayerPrefConsts.measurementDelayDefault))
                PlayerPrefs.Save();
        }

        // Start is called before the first frame update
        private void Start()
        {
            using Function f = new Function();
            // Subscribed once in Start and never removed, so these handlers stay attached across
            // visits.
            averager.OnAveragingStarted += OnAveragingStarted;
            averager.OnAveragingFailed += OnAveragingFailed;
            averager.OnIntermediateResult += UpdateSettling;
            averager.OnResultAvailable += OnResultAvailable;
        }

        // Update is called once per frame
        private void Update()
        {
            if (startIn > 0) // Do we want to start the next measurement in a few seconds? (Air pressure changes after a sweep)
            {
                // The + 1 keeps the display at 1 or above while counting: 4.99 shows 5 and 0.3
                // shows 1.
                countdown.text = ((int)(startIn + 1f)).ToString();
                startIn -= Time.deltaTime;
                // The measurement starts in the same frame the countdown reaches zero.
                if (startIn <= 0)
                {
                    progress.Hide();
                    StartMeasurement();
                }
                // The dialog's active state is changed only when it differs, and it hides once
                // startIn is no longer positive.
                if (startsIn.activeSelf != startIn > 0)
                    startsIn.SetActive(startIn > 0);
            }
            if (measuring)
            {
                int framesRemaining = averager.framesForResult - averager.AveragedFrames;
                // Each averaged frame advances half a block. For example, 100 frames left with
                // BlockSize 4096 at 48000 Hz gives 100 * 2048 / 48000 = 4, shown as 5. Integer
                // division truncates toward zero, so the value turns negative only after about one
                // second of frames beyond framesForResult.
                int secondsRemaining = framesRemaining * (averager.BlockSize >> 1) / averager.sampleRate;
                // Past the required frame count: mark the result as ready and stop averaging.
                if (secondsRemaining < 0)
                {
                    title.text = Locale.Active.StopMeasuring;
                    background.color = backgroundReady;
                    OnStopMeasurement();
                }
                else timer.text = (secondsRemaining + 1).ToString();
            }
            // Runs every frame, whether or not a measurement is in progress.
            OnUpdate();
        }

        // Start the measurement now.
        private void StartMeasurement()
        {
            using Function f = new Function();
            averager.StartAveraging();
            // Reset so the settling curve reflects only this run.
            settler.Reset();
        }

        // Setup the UI for the next page (measurement instructions).
        private void SetupNextPage()
        {
            using Function f = new Function();
            string channel = Layout.GetDisplayName(channels[measurement.Channel], measurement.Channel, Locale.Active);
            description.text = string.Format(Locale.Active.NextChannel, channel.ToLower(), measurement.NearField ? Locale.Active.NearField : Locale.Active.MainListeningPosition);
            title.text = measurement.NearField ? Locale.Active.NearFieldProgress : Locale.Active.MainListeningPositionProgress;
            // Every channel has two steps, near field (even) and listening position (odd), mapped
            // onto 25 to under 99. For example, 5 channels at channel 2 listening position gives
            // step 5 and 25 + 74 * 5 / 10 = 62. Multiplying before dividing keeps the integer
            // result from collapsing to zero.
            indicator.SetAll(title.text, 25 + 74 * ((measurement.Channel << 1) + (measurement.NearField ? 0 : 1)) / (channels.Length << 1));
            channelName.text = channel;
            startMeasurement.SetActive(true);
        }

        // Setup the UI for the next measurement.
        private void OnNextChannel()
        {
            using Function f = new Function(measurement.Channel);
            // Each channel gets a fresh settling average.
            settler.Reset();
            // Re-enabled here because OnResultAvailable and OnSlideOut turn it off.
            averager.enabled = true;
            SetupNextPage();
            background.color = measurement.NearField ? backgroundNearField : backgroundMLP;
        }
        // Called once the measurement has begun.
        private void OnAveragingStarted()
        {
            using Function f = new Function();
            measuring = true;
        }

        // Called once the measurement failed (usually because the device is not selected).
        private void OnAveragingFailed()
        {
            using Function f = new Function();
            measuring = false;
            // Restores the instruction page so the start button is shown again.
            SetupNextPage();
        }

        // Called when enough frames have been averaged.
        private void OnResultAvailable(float[] spectrum)
        {
            using Function f = new Function(spectrum);
            startMeasurement.SetActive(false);
            measuring = false;
            // Disabled so no further frames feed the curves until the next channel is set up.
            averager.enabled = false;

            // Handle the measurement result processing locally.
            Equalizer value = ParseSpectrum(spectrum);
            result.JustUpdate(0, value);
            result.Draw(1, value);
            // Store moves the state to the next step, so Done is checked only afterwards.
            measurement.Store(value, channels);
            if (measurement.Done)
            {
                // Generators are built only after the last step is stored; the flag tells them
                // whether a calibration is present.
                roomCurves = measurement.GetGenerators(channels, calibration != null);
                roomCurves.SetUpfirings(PlayerPrefs.GetInt(PlayerPrefConsts.upfiringChannelsName, PlayerPrefConsts.upfiringChannelsDefault));
            }

            SetUIState(true);
            description.text = Locale.Active.MeasurementDone;
        }

        // Call this after delivering a different result: it draws active UI elements (the continue button etc.).
        private void SetUIState(bool afterMeasurement)
        {
            using Function f = new Function(afterMeasurement);
            // After a measurement the continue panel and redo button are shown and the delay
            // toggle is hidden; before one, the reverse.
            afterChannelPanel.gameObject.SetActive(afterMeasurement);
            measurementDelay.gameObject.SetActive(!afterMeasurement);
            redoMeasurement.gameObject.SetActive(afterMeasurement);
        }

        // Do linear averaging to observe the equalizer's settling time.
        private void UpdateSettling(float[] spectrum)
        {
            using Function f = new Function(spectrum);
            // Every intermediate result is folded into the running average so the user can watch
            // the curve settle.
            settler.AddFrame(spectrum);
            result.JustUpdate(1, ParseSpectrum(settler.Average));
        }

        /// <summary>
        /// Processes the measured channels on a background thread, then opens the results.
        /// </summary>
        public void ShowResults()
        {
            using Function f = new Function();
            // The animation stays visible until the completion callback hides it.
            magic.SetActive(true);
            progress.Do(ProcessChannels, () =>
            {
                magic.SetActive(false);
                // Only OK moves on; any other value shows the endpoint error and keeps the user
                // here.
                if (canSlide == UserHandlingResult.OK)
                    Slideshow.Instance.NextSlide(resultsScreen);
                else Slideshow.Instance.Error(Locale.GetEndpointError(canSlide));
            });
        }

        /// <summary>
        /// Fetch the measurement result from the server.
        /// </summary>
        private void ProcessChannels()
        {
            using Function f = new Function();
            // Starts as OK, so when every curve already has a filter the results still open.
            canSlide = UserHandlingResult.OK;
            for (int i = 0; i < roomCurves.Length; i++)
            {
                // Only curves without a filter are sent, so a retry after a failure resumes with
                // the unfinished channels.
                if (roomCurves[i].Filter == null)
                {
                    string channelName = Layout.GetDisplayName(roomCurves[i].Channel, i, Locale.Active);
                    progress.progressText = string.Format(Locale.Active.FilteringChannel, i + 1, roomCurves.Length, channelName);
                    // The credentials are read from the login screen's input fields at this
                    // moment.
                    canSlide = roomCurves[i].ProcessOnServer(loginScreen.username.text, loginScreen.password.text);
                    // Stops at the first failure and leaves that result in canSlide for the
                    // callback.
                    if (canSlide != UserHandlingResult.OK) return;
                }
            }
        }
    }
}
