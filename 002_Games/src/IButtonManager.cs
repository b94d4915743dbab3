/// <summary>
/// The battle's skip, restart and hint buttons; ButtonManager implements it.
/// </summary>
public interface IButtonManager
{
}
