/*
 * At each turn end, passes letters along the swapper bubbles in the order their OnTurnEnd runs,
 * using static fields shared by all instances. The first swapper of a turn only records its
 * letter; each later one hands its own letter to the previous swapper and takes the first
 * swapper's recorded letter. OnTurnStart clears that shared state, and letter changes apply after
 * a short animated delay.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class LetterSwapperBubble : LetterBubble, IHandleTurnEnd, IHandleTurnStart
    {
        [SerializeField] private AudioClip transitionSFX;
        private const float changeLetterDelay = 0.2f;
        private static AudioClip staticTransitionSFX = null;

        private static LetterSwapperBubble lastBubble;

        struct LetterStruct
        {
            public int letter;
            public bool isWrongLetter;

            public LetterStruct(int letter, bool isWrongLetter)
            {
                this.letter = letter;
                this.isWrongLetter = isWrongLetter;
            }
        }
        private static LetterStruct? lastLetter;

        public override void OnSpawn()
        {
            base.OnSpawn();
            // Keeps the first non-null clip in a static field shared by all swappers.
            if( staticTransitionSFX == null && transitionSFX != null) {
                staticTransitionSFX = transitionSFX;
            }
        }

        public void OnTurnStart()
        {
            lastBubble = null;
            lastLetter = null;
        }

        public void OnTurnEnd()
        {
            RollMeOver();
        }

        void RollMeOver()
        {
            if (lastBubble != null && lastLetter != null)
            {
                // Example with swappers A(a), B(b), C(c): A records a; B gives b to A and takes a;
                // C gives c to B and takes a. lastLetter stays the first swapper's letter
                // throughout.
                lastBubble.ChangeLetter(this.letter, this.wrongLetter);
                this.ChangeLetter(lastLetter.Value.letter, lastLetter.Value.isWrongLetter);
            }
            else
            {
                lastLetter = new LetterStruct(letter, wrongLetter);
            }

            lastBubble = this;
        }

        public void ChangeLetter( int letter, bool isWrongLetter )
        {
            StartCoroutine(ChangeLetterCoroutine(letter, isWrongLetter));
        }

        IEnumerator ChangeLetterCoroutine( int letter, bool isWrongLetter )
        {
            var animator = bubbleArt.GetComponentInChildren<Animator>();
            if (animator)
            {
                animator.SetTrigger( "changeLetter" );
            }

            float elapsedTime = 0;
            // Loops until just over 0.2 s of frame time has passed, then applies the letter
            // through the setters, which refresh the art.
            while(elapsedTime <= changeLetterDelay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            this.letter = letter;
            this.wrongLetter = isWrongLetter;
        }
    }
}
