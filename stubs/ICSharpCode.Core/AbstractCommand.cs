// Stand-in for ICSharpCode.Core: the add-in command contract.
namespace ICSharpCode.Core
{
    public interface ICommand
    {
        void Run();
    }

    public abstract class AbstractCommand : ICommand
    {
        public abstract void Run();
    }
}
