using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows queued status messages one at a time, each for at least 2.2 seconds, or 0.07 s per
/// character for longer text.
/// </summary>
public class MessagePromptScript : MonoBehaviour
{
    public TextMeshProUGUI prompt;
    public GameObject MessagePrompt;

    private Queue<string> messageQueue = new Queue<string>();
    private bool isDisplayingMessage = false;
    private float messageDisplayTimePerCharacter = 0.07f; // Time per character

    public void Start()
    {
        // Starting inactive is what lets DisplayMessage and DisplayNextMessage treat inactive as
        // "free to show".
        MessagePrompt.SetActive(false); // Ensure it's inactive at the start
    }

    public void SendPrompt(string message, bool overrideCurrent = false)
    {

        if (!string.IsNullOrEmpty(message))
        {
            if (overrideCurrent)
            {
                // Clear the queue and display the new message immediately
                messageQueue.Clear();
                StopAllCoroutines();
                isDisplayingMessage = false;
                MessagePrompt.SetActive(false);
                DisplayMessage(message);
            }
            else
            {
                // Add the message to the queue
                messageQueue.Enqueue(message);

                // Start displaying messages if not already doing so
                if (!isDisplayingMessage)
                {
                    StartCoroutine(DisplayNextMessage());
                }
            }
        }
    }
    public void ClearPrompt()
    {
        messageQueue.Clear();
        StopAllCoroutines();
        MessagePrompt.SetActive(false);
        prompt.text = "";
        isDisplayingMessage = false;
    }
    private void DisplayMessage(string message)
    {
        // A message is ignored while another is showing; the queue relies on this by waiting for
        // inactivity before calling.
        if (MessagePrompt != null && !MessagePrompt.activeSelf)
        {
            MessagePrompt.SetActive(true);
            prompt.text = message;
            UpdateSize();

            // Calculate display time based on message length
            float displayTime = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);
            StartCoroutine(HideMessageAfterDelay(displayTime));
        }
    }

    private IEnumerator DisplayNextMessage()
    {
        isDisplayingMessage = true;
        while (messageQueue.Count > 0)
        {
            if (!MessagePrompt.activeSelf)
            {
                // The message is peeked and only dequeued after 0.1 s, so it stays counted in the
                // queue while it is first being displayed.
                string message = messageQueue.Peek();
                DisplayMessage(message);
                yield return new WaitForSeconds(0.1f); // Small delay before dequeuing
                messageQueue.Dequeue();
            }
            else
            {
                // Wait for the current message to hide
                yield return null;
            }
        }
        isDisplayingMessage = false;
    }

    private void UpdateSize()
    {
        // Get the preferred width and height of the TextMeshProUGUI component
        Vector2 preferredValues = prompt.GetPreferredValues();

        float fontsize = prompt.fontSize;
        // Calculate the total width (icon width + padding + text width)
        float totalWidth = preferredValues.x + 15 + fontsize; // Add some padding
        float totalHeight = 25; // Height of the image

        // Set the size of the parent RectTransform
        MessagePrompt.GetComponent<RectTransform>().sizeDelta = new Vector2(totalWidth, totalHeight);
    }

    private IEnumerator HideMessageAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        MessagePrompt.SetActive(false);
        prompt.text = "";
    }
  
}
