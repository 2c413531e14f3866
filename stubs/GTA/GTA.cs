// Stand-in for the game and its .NET script host (namespace GTA), not the game: only the members that
// RoadKill.cs calls, over a world of peds and a game clock that commands on standard input drive. Its
// renderer prints each draw call as a line. It is also the program that starts the scripts, as the game
// does: GTA.exe [--pad] SCRIPT.dll, then one command a line (see README.md).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GTA
{
    public enum FontScaling { Pixel }

    public enum TextAlignment { Right }

    public class Font
    {
        /// <summary>
        /// Height and scaling are ignored in this stub, so a font here carries only its colour,
        /// while the game's font keeps the height and scaling it is given.
        /// </summary>
        public Font(float height, FontScaling scaling)
        {
        }

        public System.Drawing.Color Color { get; set; }
    }

    public class Graphics
    {
        public FontScaling Scaling { get; set; }

        public void DrawRectangle(RectangleF rect, System.Drawing.Color color)
        {
            Console.WriteLine("DrawRectangle " + Text(rect) + " " + Text(color));
        }

        public void DrawText(string text, RectangleF rect, TextAlignment alignment, Font font)
        {
            Console.WriteLine("DrawText " + Text(rect) + " \"" + text + "\" " + alignment + " " + Text(font.Color));
        }

        private static string Text(RectangleF r)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height);
        }

        private static string Text(System.Drawing.Color c)
        {
            return c.A + "," + c.R + "," + c.G + "," + c.B;
        }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; } = new Graphics();
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyWithModifiers)
        {
            KeyWithModifiers = keyWithModifiers;
        }

        public Keys KeyWithModifiers { get; }
    }

    public class GameConsole
    {
        public void Print(string line)
        {
            Console.WriteLine("[game console] " + line);
        }
    }

    public static class Game
    {
        public static readonly GameConsole Console = new GameConsole();
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public float DistanceTo(Vector3 other)
        {
            return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
        }
    }

    public class Vehicle
    {
    }

    public class Ped
    {
        internal Vehicle damagedBy;

        public int Health { get; set; }

        public Vector3 Position { get; internal set; }

        public bool isDead => Health <= 0;

        public bool HasBeenDamagedBy(Vehicle vehicle)
        {
            return vehicle != null && damagedBy == vehicle;
        }

        public bool Exists()
        {
            return World.peds.Contains(this);
        }
    }

    public class Player
    {
        public Vehicle LastVehicle { get; internal set; }

        public Ped Character { get; } = new Ped { Health = 100 };
    }

    public static class World
    {
        internal static Player player;
        internal static List<Ped> peds;

        public static Ped[] GetAllPeds()
        {
            return peds.ToArray();
        }
    }

    public class Timer
    {
        internal static readonly List<Timer> all = new List<Timer>();
        private readonly int interval;
        private int elapsed;
        private bool running;

        public Timer(int interval)
        {
            this.interval = interval;
            all.Add(this);
        }

        public event EventHandler Tick;

        public void Start()
        {
            running = true;
            elapsed = 0;
        }

        public void Stop()
        {
            running = false;
        }

        internal void Step()
        {
            if (running && ++elapsed >= interval)
            {
                elapsed = 0;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public abstract class Script
    {
        internal static string loading;
        private int sinceTick;

        protected Script()
        {
            Filename = loading;
            FullName = GetType().FullName;
            Player = World.player;
        }

        public event EventHandler Tick;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<GraphicsEventArgs> PerFrameDrawing;

        public int Interval { get; set; }

        public string Filename { get; }

        public string FullName { get; }

        public Player Player { get; }

        internal void Step()
        {
            if (++sinceTick >= Interval)
            {
                sinceTick = 0;
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Press(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
        }

        internal void Draw(GraphicsEventArgs e)
        {
            PerFrameDrawing?.Invoke(this, e);
        }
    }

    public static class Host
    {
        private static List<Script> scripts;

        public static void Main(string[] args)
        {
            Start(args.Last(), args.Contains("--pad"));
            for (string line; (line = Console.ReadLine()) != null;)
            {
                try
                {
                    Run(line);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("bad command: " + line + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// A new world, clock and pad (in port 1 where pad is set); then each public script in the assembly
        /// at dll is created, with that file's full path in Windows form as its Filename.
        /// </summary>
        public static void Start(string dll, bool pad)
        {
            World.player = new Player();
            World.peds = new List<Ped> { World.player.Character };
            Timer.all.Clear();
            GamePad.Plug(PlayerIndex.One, pad);
            scripts = new List<Script>();
            string path = Path.GetFullPath(dll);
            Script.loading = path.Replace('/', '\\');
            foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
            {
                try
                {
                    scripts.Add((Script)Activator.CreateInstance(type));
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(type.FullName + " failed to start: " + e.InnerException);
                }
            }
        }

        public static void Run(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Ped me = World.player.Character;
            switch (words.FirstOrDefault())
            {
                case "drive":
                    World.player.LastVehicle = new Vehicle();
                    break;
                case "runover":
                    if (World.player.LastVehicle == null)
                    {
                        Console.WriteLine("no vehicle yet: drive first");
                        break;
                    }
                    for (int i = int.Parse(words[1]); i > 0; i--)
                        World.peds.Add(new Ped { Health = words.Length > 2 ? int.Parse(words[2]) : 0, Position = me.Position, damagedBy = World.player.LastVehicle });
                    break;
                case "walk":
                    Vector3 position = me.Position;
                    position.X += float.Parse(words[1], CultureInfo.InvariantCulture);
                    me.Position = position;
                    break;
                case "clear":
                    World.peds.RemoveAll(p => p != me);
                    break;
                case "health":
                    me.Health = int.Parse(words[1]);
                    break;
                case "key":
                    KeyEventArgs key = new KeyEventArgs((Keys)new KeysConverter().ConvertFromInvariantString(words[1]));
                    scripts.ForEach(s => s.Press(key));
                    break;
                case "pad":
                    GamePad.Hold(PlayerIndex.One, words[1] == "none" ? new Buttons[0] : words[1].Split(',').Select(b => (Buttons)Enum.Parse(typeof(Buttons), b)).ToArray());
                    break;
                case "wait":
                    for (int ms = int.Parse(words[1]); ms > 0; ms--)
                    {
                        for (int i = 0; i < Timer.all.Count; i++)
                            Timer.all[i].Step();
                        scripts.ForEach(s => s.Step());
                    }
                    break;
                case "draw":
                    GraphicsEventArgs frame = new GraphicsEventArgs();
                    scripts.ForEach(s => s.Draw(frame));
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
    }
}
