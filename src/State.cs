/*
 * Abstract base each screen implements: enter, exit, per-frame update and draw, a name, and a
 * transition lookup.
 */
namespace MrBeatLoop
{
    abstract class State
    {
        public abstract void enter();

        public abstract void exit();

        public abstract void update(double deltaTime);

        public abstract void draw();

        public abstract string getTransition();

        public abstract string getName();
    }
}
