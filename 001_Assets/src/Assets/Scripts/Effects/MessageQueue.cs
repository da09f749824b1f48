using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// Animates things on screen pop up
    /// </summary>
    public class MessageQueue : MonoBehaviour
    {
        public enum MessageTypes { health, weapon}

        /// <summary>
        /// How long it takes the message to come up and disappear
        /// </summary>
        [SerializeField]
        private float speed = .35f;

        /// <summary>
        /// The scale of the message over time
        /// </summary>
        [SerializeField]
        private AnimationCurve scaleCurve;

        /// <summary>
        /// The rect object that will show messages
        /// </summary>
        [SerializeField]
        private RectTransform messageObject;

        /// <summary>
        /// The current message being shown
        /// </summary>
        private KeyValuePair<string, KeyValuePair<Color, MessageTypes>> currentMessage;

        /// <summary>
        /// The queue for messages. Shows the messages in order
        /// </summary>
        private List<KeyValuePair<string, KeyValuePair<Color, MessageTypes>>> queue;

        /// <summary>
        /// Is the message scale animating
        /// </summary>
        private bool animating;

        /// <summary>
        /// The text that is displayed
        /// </summary>
        private Text text;

        /// <summary>
        /// Show a message
        /// </summary>
        /// <param name="message"></param>
        public void AddMessage(string message, Color color, MessageTypes messageType)
        {
            var newMessage = new KeyValuePair<string, KeyValuePair<Color, MessageTypes>>(message, new KeyValuePair<Color, MessageTypes>(color, messageType));

            // Text already waiting in the queue is dropped, so repeats don't pile up.
            if (!queue.Any(kvp => kvp.Key == message))
            {
                // Compares type only. A message of the current type replaces it at once and cuts
                // its animation short, while others queue. Before anything is shown, the current
                // type is health, the enum's default.
                if (currentMessage.Value.Value == newMessage.Value.Value)
                {
                    StartAnimation(newMessage);
                }
                else
                {
                    queue.Add(newMessage);
                }
            }
        }

        private void StartAnimation(KeyValuePair<string, KeyValuePair<Color, MessageTypes>> kvp)
        {
            // Stops the running ShowMessage so two animations never drive the same object.
            StopAllCoroutines();
            Reset();
            StartCoroutine(ShowMessage(kvp));
        }

        /// <summary>
        /// Animate the message onscreen
        /// </summary>
        /// <returns></returns>
        private IEnumerator ShowMessage(KeyValuePair<string, KeyValuePair<Color, MessageTypes>> kvp)
        {
            currentMessage = kvp;
            animating = true;

            float step = 0;

            text.text = kvp.Key;
            text.color = kvp.Value.Key;

            messageObject.gameObject.SetActive(true);

            // Speed is one over the duration: 0.35 per second keeps a message up about 2.9
            // seconds.
            while (step < 1)
            {
                var eval = scaleCurve.Evaluate(step);

                var scaleVector = messageObject.localScale;
                scaleVector.x = eval;
                scaleVector.y = eval;

                messageObject.localScale = scaleVector;

                step += Time.deltaTime * speed;

                yield return null;
            }

            // Clearing animating lets Update start the next queued message.
            Reset();
        }

        /// <summary>
        /// Reset the message's properties
        /// </summary>
        private void Reset()
        {
            animating = false;
            messageObject.gameObject.SetActive(false);

            messageObject.localScale = new Vector3(0, 0, 1);
        }

        private void Awake()
        {
            queue = new List<KeyValuePair<string, KeyValuePair<Color, MessageTypes>>>();

            text = messageObject.GetComponent<Text>();

            Reset();
        }

        private void Update()
        {
            //If nothing is animating and there is something in the queue, start animation
            if(queue.Count > 0 && !animating)
            {
                // StartCoroutine runs ShowMessage up to its first yield at once, so animating is
                // already true on the next Update.
                StartAnimation(queue[0]);
                queue.RemoveAt(0);
            }
        }
    }
}
