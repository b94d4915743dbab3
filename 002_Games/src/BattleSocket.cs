/*
 * Keeps one websocket connection to the battle server, subscribes to a channel for a room, and
 * passes each incoming JSON frame to a handler chosen by its type. Connect registers the built-in
 * handlers and starts Process, which opens the socket, sends queued messages, starts the ping
 * watchdog and then reads one frame per rendered frame. CheckTimeout and OnError share the
 * gotPing, timeout and connectionOpen flags. A missing ping or a socket error stops both loops,
 * shows the error overlay and reports the logs. Retry or Cancel on that overlay then resumes the
 * connection or leaves the battle.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Monster.HTTP;
using Monster.Utils;
using Monster;

public class BattleSocket : Singleton<BattleSocket>
{
    /// <summary>
    /// Replaces the first four characters of the server URL with "ws", so a URL starting "https"
    /// yields "wss" and one starting "http" yields "ws"; a trailing slash is dropped because
    /// Process appends "/".
    /// </summary>
    private readonly string domain = "ws" + Const.Urls.SERVER_URL.Substring(4).TrimEnd('/');
    private ErrorPopup errorPopup;
    public Action OnErrorEvent, OnRecoverEvent;

    /// <summary>
    /// Payload of an outgoing battle message; SendPackage serializes it to JSON text that travels
    /// inside Message.data.
    /// </summary>
    [System.Serializable] public class Data
    {
        public string action = "message";
        public string message;
    }

    [System.Serializable] private struct Identifier
    {
        public string channel;
        public string room_token;
    }

    /// <summary>
    /// Outer frame sent on the socket; identifier and data are themselves JSON text, so they appear
    /// as escaped strings inside the sent frame.
    /// </summary>
    [System.Serializable] private struct Message
    {
        public string command;
        public string identifier;
        public string data;
    }

    /// <summary>
    /// Report body built by SendLogs when the connection fails.
    /// </summary>
    [System.Serializable] struct ErrorData
    {
        public string roomToken;
        public bool gotPing;
        public string error;
        public bool websocketTerminated;
        public string[] logs;
    }

    /// <summary>
    /// Every frame sent or received since this component was created, prefixed IN or OUT; sent with
    /// each error report.
    /// </summary>
    private List<string> allMessages = new List<string>();
    private Action onConnection;

    private UpdateTime updateTime;
    private WebSocket websocket;
    /// <summary>
    /// Messages given to SendPackage while the connection is closed or terminated; Process sends
    /// them in order once it runs again.
    /// </summary>
    private IList<Message> unsentMessages = new List<Message>();
    /// <summary>
    /// Handlers keyed by message type; Connect creates this dictionary anew.
    /// </summary>
    private IDictionary<string, OnRecMsg> onRecMsgs;

    private string identifier;
    private string roomToken;

    private bool gotPing;
    private bool timeout;
    private bool connectionOpen;
    private bool websocketTerminated;
    private Coroutine timeoutProcessor;

    protected BattleSocket() { }

    private void Awake()
    {
        if (this != Instance)
        {
            Destroy(this);
            return;
        }

        GameObject errorGO = Instantiate(Resources.Load("Boss/UIPrefabs/ErrorOverlay"), transform) as GameObject;
        errorPopup = errorGO.GetComponent<ErrorPopup>();
        errorPopup.SetManager(Retry, Cancel);
    }

    /// <summary>
    /// Starts a battle connection; onConnection runs when the server confirms the subscription.
    /// Rebuilding onRecMsgs here drops handlers added earlier through AddOnRecMsg, so game handlers
    /// must be added after this call.
    /// </summary>
    public void Connect(Action onConnection, string channel, string roomToken)
    {
        print("BATTLE SOC: Starting Socket...");

        onRecMsgs = new Dictionary<string, OnRecMsg>();
        this.onConnection = onConnection;

        onRecMsgs.Add("welcome", OnWelcome);
        onRecMsgs.Add("confirm_subscription", OnConfirm);
        onRecMsgs.Add("ping", (JsonNode) => { OnPing(); });
        
        Identifier identifierStruct = new Identifier();
        identifierStruct.channel = channel;
        identifierStruct.room_token = roomToken;
        // Serialized once and reused as the identifier of every subscribe and message frame.
        identifier = JsonUtility.ToJson(identifierStruct);

        this.roomToken = roomToken;
        StartCoroutine(Process());
    }

    /// <summary>
    /// Answers the server greeting by subscribing with the stored identifier.
    /// </summary>
    private void OnWelcome(JsonNode jsonNode)
    {
        Message messageStruct = new Message();
        messageStruct.command = "subscribe";
        messageStruct.identifier = identifier;
        
        websocket.SendString(JsonUtility.ToJson(messageStruct, true));
    }

    /// <summary>
    /// After an error has set timeout, a confirmation does not run onConnection again until a ping
    /// has cleared the flag.
    /// </summary>
    private void OnConfirm(JsonNode jsonNode)
    {
        if (!timeout)
        {
            onConnection();
        }
    }

    /// <summary>
    /// With firstConnect false, as when Retry finds the socket not terminated, the existing socket
    /// is kept and only the watchdog, the queue flush and the read loop restart.
    /// </summary>
    private IEnumerator Process(bool firstConnect = true)
    {
        if (firstConnect)
        {
            string url = "client?token=" + PlayerPrefs.GetString(Constants.USER_TOKEN);
            websocket = new WebSocket(new Uri(domain + "/" + url));
            yield return websocket.Connect();
        }
        
        connectionOpen = true;
        
        // Stops any earlier watchdog so that only one CheckTimeout counts time.
        if (timeoutProcessor != null)
        {
            StopCoroutine(timeoutProcessor);
        }
        timeoutProcessor = StartCoroutine(CheckTimeout());

        for (int i = 0; i < unsentMessages.Count; i++)
        {
            SendMessage(unsentMessages[i]);
        }
        unsentMessages.Clear();

        // Cleared only after the queue is sent, so packages sent from here on go straight out.
        websocketTerminated = false;
        
        while (connectionOpen)
        {
            string recvstring = websocket.RecvString();

            if (websocket.error != null)
            {
                OnError();
            }
            else if (!string.IsNullOrEmpty(recvstring))
            {
                print("BATTLE SOC: " + recvstring);
                
                allMessages.Add("IN - " + recvstring);

                JsonNode json = JsonNode.Parse(recvstring);

                string type;

                // Control frames carry no message object, so their type sits at the top level;
                // channel frames keep it in message.type. Handlers receive json["message"], which
                // is empty for control frames.
                if (json["message"].Count == 0)
                {
                    type = json["type"].Get<string>();
                }
                else
                {
                    type = json["message"]["type"].Get<string>();
                }
                    
                if (onRecMsgs.ContainsKey(type))
                {
                    onRecMsgs[type](json["message"]);
                    
                    // A message with a numeric time field also feeds the time callback, e.g. a
                    // time of 12.5 calls updateTime(12.5f, 0).
                    if (updateTime != null && json["message"].Count != 0)
                    {
                        if (json["message"]["time"].Get<double?>() != null)
                        {
                            updateTime(Convert.ToSingle(json["message"]["time"].Get<double>()), 0);
                        }
                    }
                }
            }

            yield return null;
        }
    }

    public void AddOnRecMsg(string type, OnRecMsg onRecMsg)
    {
        // Dictionary.Add throws if the type is already registered, and this includes the built-in
        // welcome, confirm_subscription and ping.
        onRecMsgs.Add(type, onRecMsg);
    }

    public void AddOnTimeUpdate(UpdateTime updateTime)
    {
        this.updateTime = updateTime;
    }

    public void SendPackage(Data data)
    {
        Message messageStruct = new Message();
        messageStruct.command = "message";
        messageStruct.identifier = identifier;
        messageStruct.data = JsonUtility.ToJson(data);
        
        // Queued rather than sent while reconnecting; Process sends the queue when it restarts.
        if (!connectionOpen || websocketTerminated)
        {
            unsentMessages.Add(messageStruct);
        }
        else
        {
            SendMessage(messageStruct);
        }
    }

    private void SendMessage(Message message)
    {
        allMessages.Add("OUT - " + message.data);

        websocket.SendString(JsonUtility.ToJson(message, true));
    }

    private void OnPing()
    {
        gotPing = true;
    }

    private IEnumerator CheckTimeout()
    {
        // Starting at -5 gives ten seconds for the first ping. Each ping then resets the count to
        // zero and allows five more.
        float timeWaited = -5;
            
        while (connectionOpen)
        {
            yield return new WaitForFixedUpdate();

            timeWaited += Time.deltaTime;

            // A ping after an error means the link has recovered, so the loading overlay is hidden
            // and OnRecoverEvent fires once.
            if (gotPing)
            {
                if (timeout)
                {
                    Singleton<MonsterSceneLoader>.Instance.LoadingSub(false);
                    if (OnRecoverEvent != null) OnRecoverEvent();
                }
                
                timeWaited = 0;
                gotPing = false;
                timeout = false;
            }
            
            // OnError clears connectionOpen, so this loop and Process both end at their next
            // check.
            if (timeWaited >= 5)
            {
                OnError();
            }
        }
    }

    /// <summary>
    /// Shared failure path for socket errors and ping timeouts. websocketTerminated decides whether
    /// Retry opens a new socket, and it is true only for the exact already-closed error text.
    /// </summary>
    private void OnError()
    {
        if (OnErrorEvent != null) OnErrorEvent();
        timeout = true;
        errorPopup.Show(identifier, domain, null, websocket.error, timeout);
        connectionOpen = false;
        websocketTerminated = websocket.error == "The WebSocket connection has already been closed.";
        SendLogs();
    }

    /// <summary>
    /// Opens a new socket only when the old one was terminated and otherwise resumes reading on it.
    /// The sub loading overlay stays shown until a ping arrives.
    /// </summary>
    private void Retry()
    {
        StartCoroutine(Process(websocketTerminated));
        Singleton<MonsterSceneLoader>.Instance.LoadingSub(true);
    }

    /// <summary>
    /// Abandons the battle by closing the socket and returning to the map scene.
    /// </summary>
    private void Cancel()
    {
        Close();
        Singleton<MonsterSceneLoader>.Instance.LoadingMain(true);
        Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
    }

    /// <summary>
    /// Clearing connectionOpen ends the read loop and the watchdog at their next check.
    /// </summary>
    public void Close()
    {
        connectionOpen = false;
        websocket.Close();
    }

    private void SendLogs()
    {
        ErrorData errorData = new ErrorData();
		errorData.roomToken = roomToken;
		errorData.gotPing = gotPing;
		errorData.error = websocket.error;
		errorData.websocketTerminated = websocketTerminated;
		
		// Removes every backslash from each stored entry in place, so later reports also carry the
		// stripped text.
		for (int i = 0; i < allMessages.Count; i++)
		{
			allMessages[i] = allMessages[i].Replace("\\", string.Empty);
		}

		errorData.logs = allMessages.ToArray();

        IWWWClient eventClient = new WWWClient(this, "report_websocket_error", 10.0f);
        eventClient.AddData("data", JsonUtility.ToJson(errorData));
        eventClient.Request();
    }
}
