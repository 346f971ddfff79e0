/*
 * Mirrors LogIt messages into a UI Text on screen, newest first. Each message is cut to
 * maxLengthPerMessage characters and prepended to the history. The history is then cut to 5000
 * characters, so the oldest text falls off the end.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LogItDisplay : MonoBehaviour
{
    private Text AttachedText;
    [SerializeField]
    private int maxLengthPerMessage = 250;
    private string pastLogs = string.Empty;

    private void Awake()
    {
        AttachedText = GetComponent<Text>();
    }

    private void Start()
    {
        DontDestroyOnLoad(AttachedText.canvas.gameObject);
    }

    private void OnEnable()
    {
        // Removing the handler first keeps a repeated OnEnable from subscribing it twice.
        LogIt.LogEvent -= HandleLogEvent;
        LogIt.LogEvent += HandleLogEvent;
    }

    private void OnDisable()
    {
        LogIt.LogEvent -= HandleLogEvent;
    }
    
    private void HandleLogEvent(string obj)
    {
        if (obj.Length > maxLengthPerMessage)
        {
            obj = obj.Substring(0, maxLengthPerMessage);
        }

        pastLogs = obj + "\n\n" + pastLogs;
        if (pastLogs.Length > 5000)
        {
            pastLogs = pastLogs.Substring(0, 5000);
        }
        AttachedText.text = pastLogs;
    }
}
