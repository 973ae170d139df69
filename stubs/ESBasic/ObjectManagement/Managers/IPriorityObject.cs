// Stand-in for the support library ESBasic: an object that carries a priority.
namespace ESBasic.ObjectManagement.Managers
{
    public interface IPriorityObject
    {
        int PriorityLevel { get; }
    }
}
