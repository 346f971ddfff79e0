/*
 * A paint tool that marks bubbles as randomly coloured. It also edits the shared ColorRandomizer
 * through six weight input fields and a method button. Init must run first: it stores the
 * randomizer, fills the fields from it, and links randomizer events and field edits in both
 * directions. Init also passes the randomizer to two complement tools, which stay visible only
 * while the method is COMPLEMENT. OnClick either places a new ColoredBubble or converts the
 * bubbles already at the clicked position, with complement settings turned off.
 */
using UI = UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RandomBubblePaintable : BubblePaintable
    {
        public UI.InputField blueInputField;
        public UI.InputField redInputField;
        public UI.InputField greenInputField;

        public UI.InputField yellowInputField;
        public UI.InputField purpleInputField;
        public UI.InputField tealInputField;

        public UI.Button randomMethodButton;
        public UI.Text randomMethodButtonText;

        /// <summary>
        /// Two complement paint tools that share this randomizer. Init hands it to them, and their
        /// game objects are shown only while the method is COMPLEMENT.
        /// </summary>
        public RandomComplementBubblePaintable randomComplementOnce;
        public RandomComplementBubblePaintable randomComplementEach;

        /// <summary>
        /// Stays null until Init runs; OnDestroy relies on this to skip unsubscribing when Init was
        /// never called.
        /// </summary>
        ColorRandomizer colorRandomizer = null;

        public void Init(ColorRandomizer colorRandomizer)
        {
            this.colorRandomizer = colorRandomizer;

            // The fields are filled before the subscriptions are made, so the current weights
            // appear even though no change event has been raised yet.
            UpdateText();

            this.colorRandomizer.RandomMethodChangedEvent += OnRandomMethodChanged;

            this.colorRandomizer.BlueRandomWeightChangedEvent += OnBlueRandomWeightChanged;
            this.colorRandomizer.RedRandomWeightChangedEvent += OnRedRandomWeightChanged;
            this.colorRandomizer.GreenRandomWeightChangedEvent += OnGreenRandomWeightChanged;
            this.colorRandomizer.YellowRandomWeightChangedEvent += OnYellowRandomWeightChanged;
            this.colorRandomizer.PurpleRandomWeightChangedEvent += OnPurpleRandomWeightChanged;
            this.colorRandomizer.TealRandomWeightChangedEvent += OnTealRandomWeightChanged;

            blueInputField.onEndEdit.AddListener(OnBlueEndEdit);
            redInputField.onEndEdit.AddListener(OnRedEndEdit);
            greenInputField.onEndEdit.AddListener(OnGreenEndEdit);
            yellowInputField.onEndEdit.AddListener(OnYellowEndEdit);
            purpleInputField.onEndEdit.AddListener(OnPurpleEndEdit);
            tealInputField.onEndEdit.AddListener(OnTealEndEdit);

            randomMethodButton.onClick.AddListener(OnRandomMethodClicked);

            // The complement tools receive the same randomizer instance, so weight and method
            // edits made here also apply to what they paint.
            randomComplementOnce.Init(this.colorRandomizer);
            randomComplementEach.Init(this.colorRandomizer);

            randomComplementOnce.gameObject.SetActive(this.colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
            randomComplementEach.gameObject.SetActive(this.colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
        }

        void OnDestroy()
        {
            // Randomizer handlers are removed only when Init ran; the input field and button
            // listeners are removed regardless.
            if (colorRandomizer != null)
            {
                colorRandomizer.RandomMethodChangedEvent -= OnRandomMethodChanged;

                colorRandomizer.BlueRandomWeightChangedEvent -= OnBlueRandomWeightChanged;
                colorRandomizer.RedRandomWeightChangedEvent -= OnRedRandomWeightChanged;
                colorRandomizer.GreenRandomWeightChangedEvent -= OnGreenRandomWeightChanged;
                colorRandomizer.YellowRandomWeightChangedEvent -= OnYellowRandomWeightChanged;
                colorRandomizer.PurpleRandomWeightChangedEvent -= OnPurpleRandomWeightChanged;
                colorRandomizer.TealRandomWeightChangedEvent -= OnTealRandomWeightChanged;
            }

            blueInputField.onEndEdit.RemoveListener(OnBlueEndEdit);
            redInputField.onEndEdit.RemoveListener(OnRedEndEdit);
            greenInputField.onEndEdit.RemoveListener(OnGreenEndEdit);
            yellowInputField.onEndEdit.RemoveListener(OnYellowEndEdit);
            purpleInputField.onEndEdit.RemoveListener(OnPurpleEndEdit);
            tealInputField.onEndEdit.RemoveListener(OnTealEndEdit);

            randomMethodButton.onClick.RemoveListener(OnRandomMethodClicked);
        }

        void OnRandomMethodChanged(RandomMethod randomMethod)
        {
            // The label is read from the randomizer rather than from the event argument, and is
            // upper-cased.
            randomMethodButtonText.text = colorRandomizer.randomMethod.ToString().ToUpper();
            randomComplementOnce.gameObject.SetActive(colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
            randomComplementEach.gameObject.SetActive(colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
        }

        void OnBlueRandomWeightChanged(float value)
        {
            // Concatenating with an empty string formats the float using the current culture,
            // which is also the culture float.TryParse uses when the field is edited back.
            blueInputField.text = value + string.Empty;
        }

        void OnRedRandomWeightChanged(float value)
        {
            redInputField.text = value + string.Empty;
        }

        void OnGreenRandomWeightChanged(float value)
        {
            greenInputField.text = value + string.Empty;
        }

        void OnYellowRandomWeightChanged(float value)
        {
            yellowInputField.text = value + string.Empty;
        }

        void OnPurpleRandomWeightChanged(float value)
        {
            purpleInputField.text = value + string.Empty;
        }

        void OnTealRandomWeightChanged(float value)
        {
            tealInputField.text = value + string.Empty;
        }

        void OnBlueEndEdit(string text)
        {
            float value;

            // A parsed number becomes the blue weight. Text that does not parse leaves the weight
            // unchanged by assigning the current value back; the other five colour handlers follow
            // the same rule.
            if (float.TryParse(text, out value))
            {
                colorRandomizer.blueRandomWeight = value;
            }
            else
            {
                colorRandomizer.blueRandomWeight = colorRandomizer.blueRandomWeight;
            }
        }

        void OnRedEndEdit(string text)
        {
            float value;

            if (float.TryParse(text, out value))
            {
                colorRandomizer.redRandomWeight = value;
            }
            else
            {
                colorRandomizer.redRandomWeight = colorRandomizer.redRandomWeight;
            }
        }

        void OnGreenEndEdit(string text)
        {
            float value;

            if (float.TryParse(text, out value))
            {
                colorRandomizer.greenRandomWeight = value;
            }
            else
            {
                colorRandomizer.greenRandomWeight = colorRandomizer.greenRandomWeight;
            }
        }

        void OnYellowEndEdit(string text)
        {
            float value;

            if (float.TryParse(text, out value))
            {
                colorRandomizer.yellowRandomWeight = value;
            }
            else
            {
                colorRandomizer.yellowRandomWeight = colorRandomizer.yellowRandomWeight;
            }
        }

        void OnPurpleEndEdit(string text)
        {
            float value;

            if (float.TryParse(text, out value))
            {
                colorRandomizer.purpleRandomWeight = value;
            }
            else
            {
                colorRandomizer.purpleRandomWeight = colorRandomizer.purpleRandomWeight;
            }
        }

        void OnTealEndEdit(string text)
        {
            float value;

            if (float.TryParse(text, out value))
            {
                colorRandomizer.tealRandomWeight = value;
            }
            else
            {
                colorRandomizer.tealRandomWeight = colorRandomizer.tealRandomWeight;
            }
        }

        void OnRandomMethodClicked()
        {
            // HTM switches to COMPLEMENT, and any other method, including COMPLEMENT, switches to
            // HTM, so repeated clicks alternate between the two.
            if (colorRandomizer.randomMethod == RandomMethod.HTM)
            {
                colorRandomizer.randomMethod = RandomMethod.COMPLEMENT;
            }
            else
            {
                colorRandomizer.randomMethod = RandomMethod.HTM;
            }

            randomComplementOnce.gameObject.SetActive(colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
            randomComplementEach.gameObject.SetActive(colorRandomizer.randomMethod == RandomMethod.COMPLEMENT);
        }

        /// <summary>
        /// Refreshes all six fields and the button label from the randomizer's current state; Init
        /// calls it once, and it can be called again at any time.
        /// </summary>
        public void UpdateText()
        {
            blueInputField.text = colorRandomizer.blueRandomWeight + string.Empty;
            redInputField.text = colorRandomizer.redRandomWeight + string.Empty;
            greenInputField.text = colorRandomizer.greenRandomWeight + string.Empty;
            yellowInputField.text = colorRandomizer.yellowRandomWeight + string.Empty;
            purpleInputField.text = colorRandomizer.purpleRandomWeight + string.Empty;
            tealInputField.text = colorRandomizer.tealRandomWeight + string.Empty;

            randomMethodButtonText.text = colorRandomizer.randomMethod.ToString().ToUpper();
        }

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            // Reads all the entries stored at this position, which can sit on different layers;
            // null or empty means nothing is there yet.
            var cell = levelEditor.board.GetCells(gridPosition);

            if (cell == null || cell.Count == 0)
            {
                // The new bubble comes from GetBubble and is set up as randomizable, using this
                // randomizer and its current random type. Complement is turned off and the
                // complement method is set to BY_POINT.
                var coloredBubble = GetBubble(levelEditor) as ColoredBubble;
                coloredBubble.isRandomizable = true;
                coloredBubble.colorRandomizer = colorRandomizer;
                coloredBubble.randomType = colorRandomizer.randomType;
                coloredBubble.isRandomComplement = false;
                coloredBubble.randomComplementMethod = RandomComplementMethod.BY_POINT;

                coloredBubble.Normalize();

                SetCell(levelEditor.board, gridPosition, coloredBubble);
                return;
            }

            foreach (var iCell in cell)
            {
                var coloredBubbleOrJewel = iCell as ColoredBubble;

                // A plain ColoredBubble, or a ColoredBubble subclass marked as a layer, is kept
                // and reconfigured in place. Any other subclass, and any entry that is not a
                // ColoredBubble at all, is replaced by a fresh bubble from GetBubble.
                if (coloredBubbleOrJewel != null && coloredBubbleOrJewel.GetType() != typeof(ColoredBubble) && !coloredBubbleOrJewel.isLayer)
                {
                    coloredBubbleOrJewel = null;
                }

                if (coloredBubbleOrJewel == null)
                {
                    coloredBubbleOrJewel = GetBubble(levelEditor) as ColoredBubble;
                }

                coloredBubbleOrJewel.isRandomizable = true;
                coloredBubbleOrJewel.colorRandomizer = colorRandomizer;
                coloredBubbleOrJewel.randomType = colorRandomizer.randomType;
                coloredBubbleOrJewel.isRandomComplement = false;
                coloredBubbleOrJewel.randomComplementMethod = RandomComplementMethod.BY_POINT;

                coloredBubbleOrJewel.Normalize();

                // Only replacement bubbles are written back with SetCell; a kept bubble is already
                // on the board and was changed in place.
                if (iCell != coloredBubbleOrJewel)
                {
                    SetCell(levelEditor.board, gridPosition, coloredBubbleOrJewel);
                }
            }
        }
    }
}
