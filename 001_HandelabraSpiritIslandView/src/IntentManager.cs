/*
 * Queues view-chosen answers for engine activations and runs them one at a time. AddIntent either
 * answers an activation immediately or queues it; the game view controller may peek with
 * GetNextIntent and then call ProcessNextIntent, which dequeues, gives the info and, if allowed,
 * runs the activation's Proceed coroutine, notifying GameViewController before and after.
 * _processingIntent stays set until that coroutine ends or the intent is discarded, and both peek
 * and process do nothing while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class IntentManager : MonoBehaviour
    {
        public GameViewController GameViewController;

        [NonSerialized]
        private Queue<Intent> _intentQueue = new Queue<Intent>();
        [NonSerialized]
        private Intent _processingIntent;

        public bool IsProcessingIntent => _processingIntent != null;

        public void AddIntent(Activation activation, bool allowProceed, params object[] info)
        {

            // no duplicates
            if (_intentQueue.Any(i => i.Activation == activation))
                return;

            // don't override processing intent
            if (_processingIntent?.Activation == activation)
                return;

            // The checks above ignore an activation that is already queued or in progress, so each
            // activation appears at most once. Intents without allowProceed never enter the queue;
            // their info is given right away and nothing proceeds.
            Intent intent = new Intent(activation, allowProceed, info);
            if (allowProceed)
            {
                _intentQueue.Enqueue(intent);
            }
            else
            {
                intent.GiveInfo();
            }
        }

        // To let the game controller look at the next intent and do whatever it needs to do
        // to get ready
        public Intent GetNextIntent()
        {
            Intent intent = null;
            if (_processingIntent == null && _intentQueue.Any())
            {
                intent = _intentQueue.Peek();
            }

            return intent;
        }

        // Starts the top possible intent and proceeds with the activation
        public void ProcessNextIntent()
        {
            if (_processingIntent == null && _intentQueue.Any())
            {
                _processingIntent = _intentQueue.Dequeue();

                ProcessIntent(_processingIntent);
            }
        }

        /// <summary>
        /// Each failure path clears _processingIntent so the next ProcessNextIntent can dequeue,
        /// while the success path leaves it set until the coroutine clears it.
        /// </summary>
        private void ProcessIntent(Intent intent)
        {
            // make sure this activation is designated as one that should use intents in the view
            if (intent.Activation.CanBeUsedByView)
            {
                // try to give info to that intent
                if (intent.GiveInfo())
                {
                    if (intent.AllowProceed)
                    {
                        // Called before the coroutine starts, so the controller sees the
                        // activation before Proceed runs.
                        GameViewController.WillProceedWithActivation(intent.Activation);

                        // then proceed with this activation
                        StartCoroutine(ProceedWithActivationCoroutine(intent));
                    }
                    else
                    {
                        Debug.LogWarning("Not proceeding since AllowProceed is false: " + intent.Activation.ToString());
                        _processingIntent = null;

                    }
                }
                else
                {
                    // got invalid info
                    Debug.LogWarning("Discarding activation from invalid intent: " + intent.Activation.ToString());
                    _processingIntent = null;
                }


            }
            else
            {
                Debug.LogWarning("Discarding activation that cannot be used: " + intent.Activation.ToString());
                _processingIntent = null;
            }
        }

        private System.Collections.IEnumerator ProceedWithActivationCoroutine(Intent intent)
        {
            LogRecorder.WriteFriendlyLogFileOutput(string.Format("IntentManager calling Proceed: {0}", intent.Activation));

            // Waits for the engine's Proceed coroutine to finish before notifying the controller
            // and freeing the slot for the next intent.
            yield return StartCoroutine(intent.Activation.Proceed());

            GameViewController.ProceededWithActivation(intent.Activation);
            _processingIntent = null;
        }

        public void StopAndClearQueue()
        {
            // does this stop the process in progress?
            StopAllCoroutines();

            // Stopping the coroutines means ProceedWithActivationCoroutine never reaches its own
            // cleanup, so the in-progress slot is cleared here directly along with the queue.
            _intentQueue.Clear();
            _processingIntent = null;
        }

        public bool HasIntent(Activation activation)
        {
            return _processingIntent?.Activation == activation || _intentQueue.Any(i => i.Activation == activation);
        }

        public int GetIntentCount()
        {
            // Counts waiting intents plus one for the intent in progress: two queued while one
            // runs gives 3.
            int count = _intentQueue.Count();
            if (_processingIntent != null)
                count++;
            return count;
        }
    }
}
