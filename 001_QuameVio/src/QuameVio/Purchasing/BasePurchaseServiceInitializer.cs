/*
 * Abstract persistent component that, on Start, asks PurchaseService to initialize in-app
 * purchasing with the SKUs, Android key and receipt validator that subclasses supply.
 * HandleInitResult logs success. On failure it waits in real time and calls InitService again with
 * the same arguments, lengthening the wait each time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    public abstract class BasePurchaseServiceInitializer : MonoBehaviour
    {
        const bool m_editorDebug = false;

        protected static BasePurchaseServiceInitializer Instance;

        int secondsToWait = 60;

        protected abstract string[] Skus { get; }
        protected abstract string AndroidIapKey { get; }
        protected abstract IReceiptValidator ReceiptValidator { get; }

        public void Start()
        {
            DontDestroyOnLoad(gameObject);
            PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, m_editorDebug, HandleInitResult, this);
        }

        void HandleInitResult(bool success)
        {
            if (success)
            {
                LogIt.Log(this, $"Success initializing IAP!");
            }
            else
            {
                LogIt.Error(this, $"Error initializing IAP.");
                StartCoroutine(WaitThenAttemptInitializingAgain());
            }
        }

        IEnumerator WaitThenAttemptInitializingAgain()
        {
            LogIt.Log(this, $"Waiting {secondsToWait} before attempting IAP initialization again.");
            // A realtime wait, so a zero or reduced Time.timeScale does not stretch the delay.
            yield return new WaitForSecondsRealtime(secondsToWait);

            // Waits run 60, 120, 180 seconds and so on, held at 900. The lower bound of 10 is
            // never reached because the value only grows.
            secondsToWait = Mathf.Clamp(secondsToWait + 60, 10, 900);

            LogIt.Log(this, $"Attempting IAP initialization again.");
            PurchaseService.Instance.InitService(Skus, AndroidIapKey, ReceiptValidator, m_editorDebug, HandleInitResult, this);
        }
    }
}
