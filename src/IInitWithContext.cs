/// <summary>
/// Screens and views that take their data as one context object when they are opened.
/// </summary>
public interface IInitWithContext
{
    void InitWithContext(object context);
}
