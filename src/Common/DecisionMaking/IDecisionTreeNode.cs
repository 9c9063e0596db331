/*
 * Declares a generic tree node that accepts a DecisionTreeVisitor of the same type argument.
 */
namespace Common.DecisionMaking
{
    public interface IDecisionTreeNode<T>
    {
        void AcceptVisitor(DecisionTreeVisitor<T> visitor);
    }
}
