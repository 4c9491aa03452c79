// Stand-in for the outside update engine's UpdateAction (the engine is not served by any registry).
// The engine, as host, runs Execute and, when the update fails later, RollbackExecute on the same instance.
namespace Kjs.AppLife.Update.Engine.Core
{
    public abstract class UpdateAction
    {
        public abstract void Execute(UpdateContext context);

        public virtual void RollbackExecute(UpdateContext context)
        {
        }
    }
}
