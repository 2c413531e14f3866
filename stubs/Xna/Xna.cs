// Stand-in for the Xbox 360 pad and its input library (Microsoft.Xna.Framework.Input): the pad is a
// device that this machine has not. Only the members that RoadKill.cs calls, and, for the stand-in
// host program, a way to plug a pad into a port and set the buttons that it holds.
namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64,
        RightStick = 128, LeftShoulder = 256, RightShoulder = 512, BigButton = 2048, A = 4096,
        B = 8192, X = 16384, Y = 32768
    }

    public struct GamePadState
    {
        private readonly Buttons held;

        internal GamePadState(bool connected, Buttons held)
        {
            IsConnected = connected;
            this.held = held;
        }

        public bool IsConnected { get; }

        public bool IsButtonDown(Buttons button)
        {
            return IsConnected && (held & button) == button;
        }
    }

    public static class GamePad
    {
        private static readonly bool[] plugged = new bool[4];
        private static readonly Buttons[] held = new Buttons[4];

        public static GamePadState GetState(PlayerIndex index)
        {
            return new GamePadState(plugged[(int)index], held[(int)index]);
        }

        /// <summary>For the host program: plugs a pad into the port, or pulls it out with its buttons released.</summary>
        public static void Plug(PlayerIndex index, bool pad)
        {
            plugged[(int)index] = pad;
            held[(int)index] = 0;
        }

        /// <summary>For the host program: the buttons that the pad in the port holds from now on.</summary>
        public static void Hold(PlayerIndex index, params Buttons[] buttons)
        {
            held[(int)index] = 0;
            foreach (Buttons button in buttons)
                held[(int)index] |= button;
        }
    }
}
