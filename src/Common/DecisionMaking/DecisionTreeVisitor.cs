namespace Common.DecisionMaking
{
    /// <summary>
    /// Base of the visitors that decision tree nodes accept.
    /// </summary>
    public abstract class DecisionTreeVisitor<T>
    {
    }
}
