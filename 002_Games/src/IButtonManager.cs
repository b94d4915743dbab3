/// <summary>
/// The battle's skip, restart and hint buttons as a game sees them: whether each is shown and
/// acted on, and what a press does. ButtonManager implements it.
/// </summary>
public interface IButtonManager
{
	void ToggleHintUsable(bool usable);
	void ToggleSkipUsable(bool usable);
	void ToggleRestartUsable(bool usable);
	void ToggleSkipActive(bool active);
	void ToggleRestartActive(bool active);
	void ToggleHintActive(bool active);
	void AddSkipEvent(OnSkipPressed onSkipPressed);
	void AddRestartEvent(OnRestartPressed onRestartPressed);
	void AddHintEvent(OnHintPressed onHintPressed);
}
