using System.Collections;

// The events of a game session: the model's timer, the controller's question cycle, the battle
// buttons and the battle socket.
public delegate void OnTimeUpdate(float playtime);
public delegate void OnTimesUp();
public delegate void OnResult(int newscore, DataController.IGame game);
public delegate void OnGameFinished();
public delegate void QuestionLoaded();
public delegate void QuestionAnswered();
public delegate void OnTutorial();
public delegate void OnSkipOverride();
public delegate void OnSkipPressed();
public delegate void OnHintPressed();
public delegate void OnRestartPressed();
public delegate void OnClickAnswer();
public delegate void OnSendToBackground();
public delegate void OnReturnFromBackground();
public delegate void UpdateTime(float playtime, float bossattack);
public delegate void OnRecMsg(JsonNode message);
