/*
 * Queues letter events from the word board and plays them as banners while player input on the
 * shooter is held off. At most one bad-letter banner and one good-letter banner play at a time.
 * Letters are only queued when option equals 1. A letter reveal or a turn end starts a single
 * coroutine that drains both queues frame by frame. Input is turned back on once both queues are
 * empty and isPlaying is false. Init must run before any event arrives, because it creates the
 * queues and banner instances and subscribes to the events.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan {
    public class LetterSequenceController : MonoBehaviour {
        /// <summary>
        /// Static and shared by every instance. When it is not 1, no letters are queued and
        /// isPlaying is false, so each sequence finishes inside StartSequence and input is
        /// re-enabled at once.
        /// </summary>
        public static int option = 3;
        [SerializeField]
        BadLetterBanner badLetterPrefab;

        [SerializeField]
        GoodLetterBanner goodLetterPrefab;
            
        BadLetterBanner activeBadLetter;

        GoodLetterBanner activeGoodLetter;

        /// <summary>
        /// Pending good letters, each paired with how many times it occurs in the answer phrase,
        /// consumed front first.
        /// </summary>
        List<LetterCountPair> goodLetters;

        /// <summary>
        /// Pending bad letters, consumed in arrival order.
        /// </summary>
        List<char> badLetters;

        IZallaVanBubbleShooter bubbleShooter;

        /// <summary>
        /// Set while the Sequence coroutine runs, so repeated triggers do not start a second copy.
        /// </summary>
        bool isDoingSequence;

        /// <summary>
        /// Set while GoodLetterSequence runs, and blocks dequeuing the next good letter until the
        /// current banner has fully transitioned out.
        /// </summary>
        bool isPlayingGoodLetter;

        public bool isPlaying {

            // True only when option is 1 and the good banner is moving in, showing or moving out,
            // or the bad banner is playing. Sequence keeps looping, and input stays off, while
            // this holds.
            get {
                return (activeGoodLetter.isTransitioningIn || activeGoodLetter.isTransitioningOut || activeGoodLetter.isOn ||
                        activeBadLetter.isPlaying) && option==1;
            }
        }

        public void Init(IZallaVanBubbleShooter bubbleShooter)
        {
            this.bubbleShooter = bubbleShooter;
            goodLetters = new List<LetterCountPair>();
            badLetters = new List<char>();
            activeBadLetter = GameObject.Instantiate(badLetterPrefab);
            activeGoodLetter = GameObject.Instantiate(goodLetterPrefab);
            Bind();
        }

        void OnDestroy()
        {
            Unbind();
        }

        private void Bind()
        {
            bubbleShooter.wordBoard.GoodLetterRevealEvent += OnGoodLetterReveal;
            bubbleShooter.wordBoard.BadLetterEvent += OnBadLetter;
            bubbleShooter.bubbleShooter.TurnEndEvent += OnTurnEnd;
            bubbleShooter.LetterRevealEvent += OnLetterReavealed;
           
        }
        
       
        private void Unbind()
        {
            // bubbleShooter is still null if the object is destroyed before Init ran, and then
            // there is nothing to unsubscribe.
            if (bubbleShooter != null)
            {
                bubbleShooter.wordBoard.GoodLetterRevealEvent -= OnGoodLetterReveal;
                bubbleShooter.wordBoard.BadLetterEvent -= OnBadLetter;
                bubbleShooter.bubbleShooter.TurnEndEvent -= OnTurnEnd;
                bubbleShooter.LetterRevealEvent -= OnLetterReavealed;
            }

        }
        private void OnBadLetter(char letter)
        {
            if(option != 1)
            {
                return;
            }
            // Bad letters that arrive during the next-segment sequence are dropped, not queued.
            if(bubbleShooter.isDoingNextSegmentSequence)
            {
               
                return;
            }
            badLetters.Add(letter);


        }



        private void OnGoodLetterReveal(char letter)
        {
            if (option != 1)
            {
                return;
            }

            LetterCountPair pair = new LetterCountPair();
            // Split returns one more piece than there are separators, so this counts occurrences:
            // "BANANA".Split('A') gives four pieces, which yields a count of 3.
            pair.count = bubbleShooter.wordBoard.answerPhrase.Split(letter).Length - 1;

            pair.letter = letter;
            goodLetters.Add(pair);




        }


        private void OnLetterReavealed(char x)
        {
            StartSequence();
        }
        private void OnTurnEnd()
        {
            StartSequence();
        }

        private void StartSequence()
        {
            // Both triggers can fire in the same turn, and this flag keeps only one Sequence
            // running.
            if (!isDoingSequence)
            { 
                isDoingSequence = true;
                // Input is disabled before the coroutine starts. If nothing is queued, Sequence
                // re-enables it immediately.
                bubbleShooter.bubbleShooter.inputEnabled = false;
                StartCoroutine(Sequence());
            }
        }

        private IEnumerator Sequence()
        {
            // Runs SequenceLoop once per frame until both queues are empty and no banner is
            // active.
            while(goodLetters.Count > 0 || badLetters.Count > 0 || isPlaying)
            {
                SequenceLoop();
                yield return null;
            }
            isDoingSequence = false;
            bubbleShooter.bubbleShooter.inputEnabled = true;
        }



        private void SequenceLoop()
        {

            // The bad and good banners are checked separately, so both can show at once. At most
            // one of each is dequeued per frame.
            if (!activeBadLetter.isPlaying && badLetters.Count > 0)
            {
                char letter = badLetters[0];
                badLetters.RemoveAt(0);
                activeBadLetter.letter = letter;
                activeBadLetter.Play();
            }

            if (!isPlayingGoodLetter && goodLetters.Count > 0)
            {
                char letter = goodLetters[0].letter;
                int count = goodLetters[0].count;
                goodLetters.RemoveAt(0);
                activeGoodLetter.letter = letter;
                activeGoodLetter.count = count;


                // Simplifies to 1.5 + 0.8 × count seconds, so a letter found 3 times gets 1.5 +
                // 2.4 = 3.9 s.
                float duration = .25f + .4f * count + (1.25f + .4f * count);

                isPlayingGoodLetter = true;
                StartCoroutine(GoodLetterSequence(duration));
            }
        }
       
        /// <summary>
        /// Drives one good-letter banner: it turns the banner on, waits for it to finish
        /// transitioning in, holds it, then turns it off and waits for the transition out before
        /// freeing the slot for the next letter.
        /// </summary>
        private IEnumerator GoodLetterSequence(float duration)
        {
            float minimumDuration = 1f;
            float elapsedTime = 0f;

            activeGoodLetter.isOn = true;

            // Yields one frame before polling the transition flag. That frame's time counts toward
            // the hold.
            yield return null;
            elapsedTime += Time.deltaTime;

            while (activeGoodLetter.isTransitioningIn)
            {
                yield return null;
                elapsedTime += Time.deltaTime;
            }


            // Holds until duration runs out, or stops earlier once the board has finished
            // revealing and at least one second has passed. Time spent transitioning in counts
            // toward both limits. For example, with duration 3.9 and the board done at 0.6 s, the
            // hold ends at 1 s.
            while (elapsedTime < duration && (bubbleShooter.wordBoard.isRevealingLetters
                                            || elapsedTime < minimumDuration))
            {
                yield return null;
                elapsedTime += Time.deltaTime;

            }

            activeGoodLetter.isOn = false;
            // Yields a frame again before polling the transition-out flag. Time from here on is
            // not measured.
            yield return null;


            while (activeGoodLetter.isTransitioningOut)
            {
                yield return null;
            }
            isPlayingGoodLetter = false;
        }



 


        /// <summary>
        /// A mutable pair, created by OnGoodLetterReveal and read back in SequenceLoop.
        /// </summary>
        private class LetterCountPair
        {
            public char letter;
            public int count;
        }
    }
}
