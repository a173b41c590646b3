/*
 * In-game chat panel. Messages typed locally are appended to the output label and sent to the
 * other peers through an RPC. System messages are localization keys with parameters separated by
 * '|'. The board keeps only the last charLimit characters, and Enter moves focus to the input
 * field.
 */
using UnityEngine;

public class Chat : MonoBehaviour
{
    [SerializeField] private UIInput inputInput;
    [SerializeField] private UILabel outputLabel;
    [SerializeField] private UIScrollView outputScrollPanel;
    [SerializeField] private int charLimit = 1024;

    private bool ignoreNextEnter = false;
    private static Chat instance;

    public static Chat Instance
    {
        get
        {
            if (instance == null)
            {
                // Falls back to a scene search when no instance has registered yet; OnDestroy
                // clears the reference so it is searched for again.
                instance = (Chat)FindObjectOfType(typeof(Chat));
            }
            return instance;
        }
    }

    private void Awake()
    {
        // Puts the chat's network traffic in its own group, identified by the enum value's hash
        // code.
        networkView.group = GameSettings.NetGroup.Chat.GetHashCode();
        if (instance == null)
        {
            instance = this;
        }
    }
    private void Start()
    {
        Wipe();
    }

    //Update:
    //Executes on every frame
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return))
        {
            // The first Enter release focuses the input and sets the flag, and the next release
            // only clears it, so Enter alternates between focusing the field and leaving it to the
            // input.
            if (!ignoreNextEnter && !inputInput.isSelected)
            {
                inputInput.isSelected = true;
                ignoreNextEnter = true;
            }
            else
            {
                ignoreNextEnter = false;
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [RPC]
    private void OnNewForeignMessage(string messageText)
    {
        outputLabel.text += messageText;
        TruncateMessageBoard();
        outputScrollPanel.ResetPosition();
    }

    public void Wipe()
    {
        outputLabel.text = string.Empty;
        outputScrollPanel.ResetPosition();
    }
    public void AddNewSystemMessage(string messageText)
    {
        // Expects "key|p1|p2": [br] becomes a newline, [i] becomes raw parameter i and [Li]
        // becomes the localized parameter, so "[1] lost [L2]" with "Bob|ship" shows Bob and the
        // localized ship text.
        string[] split = messageText.Split('|');
        messageText = Localization.instance.Get(split[0]);
        messageText = messageText.Replace("[br]", "\n");

        for (int i = 1; i < split.Length; i++)
        {
            messageText = messageText.Replace("[" + (i) + "]", split[i]);
        }
        for (int i = 1; i < split.Length; i++)
        {
            if (messageText.IndexOf("[L" + (i) + "]") != -1)
            {
                messageText = messageText.Replace("[L" + (i) + "]", Localization.instance.Get(split[i]));
            }
        }

        outputLabel.text += "\n" + messageText;

        TruncateMessageBoard();
        outputScrollPanel.ResetPosition();
    }

    public void OnNewMessage()
    {
        // The sender's name comes from PlayerPrefs; the leading newline starts a new line on the
        // board.
        string messageText = "\n-" + PlayerPrefs.GetString("PlayerName") + ": " + inputInput.value;
        outputLabel.text += messageText;
        TruncateMessageBoard();
        outputScrollPanel.ResetPosition();

        // Goes only to the other peers because the sender has already appended the text locally.
        networkView.RPC("OnNewForeignMessage", RPCMode.Others, messageText);

        inputInput.value = string.Empty;
    }

    private void TruncateMessageBoard()
    {
        if (outputLabel.text.Length > charLimit)
        {
            // Keeps the tail: at a 1024 limit, 1030 characters lose their first 6.
            outputLabel.text = outputLabel.text.Substring(outputLabel.text.Length - charLimit);
        }
    }
}
