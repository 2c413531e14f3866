/*
 * Counts pedestrians killed or badly hurt by the player's last vehicle and shows a road-kill
 * count, a score and a multiplier in a HUD corner that fades out when idle. Each 100 ms script
 * tick first polls the gamepad, then scans every ped in the world; a newly counted ped raises the
 * count, adds the current multiplier to the score and restarts the HUD and burst timers. Kills
 * less than a second apart form a burst whose length raises the multiplier, and a two-second timer
 * later halves it back toward 1. A keyboard key or gamepad button combo, read from an INI file
 * next to the script, brings the HUD back to full opacity. A slower timer prunes the list of
 * counted peds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GTA;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace TalviDex
{
    /// <summary>
    /// Wrapper over the Win32 profile-string functions, bound to the one INI file path given at
    /// construction.
    /// </summary>
    public class IniFile
    {
        public string path;
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            // GetPrivateProfileString writes at most 255 characters, terminator included, into
            // this buffer, so longer values come back cut short; a missing section or key yields
            // the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }

    }

    /// <summary>
    /// Game script holding all road-kill state; its key, tick, draw and timer handlers all read and
    /// write the fields below.
    /// </summary>
    public class RoadKill : Script
    {
        private enum eActions { Display, NUMBEROFSTATES };
        /// <summary>
        /// Keys are array references, so a lookup only succeeds with the same array instance that
        /// was added; CheckPad gets those instances back from buttonKeyList.
        /// </summary>
        private Dictionary<Microsoft.Xna.Framework.Input.Buttons[], eActions> buttonMapping;
        private Dictionary<System.Windows.Forms.Keys, eActions> keyMapping;
        /// <summary>
        /// Stays null unless a gamepad was connected when the constructor ran.
        /// </summary>
        private List<Microsoft.Xna.Framework.Input.Buttons[]> buttonKeyList;
        /// <summary>
        /// Peds already counted; being in this list keeps a ped from being scored again on later
        /// scans.
        /// </summary>
        private List<Ped> listOfPeds = new List<Ped>();
        private X360Pad gamePad;

        private Microsoft.Xna.Framework.Input.Buttons[] displayButtonArr;

        private long pedsDead;
        /// <summary>
        /// Value of pedsDead when the current burst began; the difference gives the number of kills
        /// within the burst.
        /// </summary>
        private long pedsDeadAtBurstStart;
        private long score;
        /// <summary>
        /// Repeating 15 s timer that prunes listOfPeds.
        /// </summary>
        private GTA.Timer timerToClearPedsList;
        /// <summary>
        /// Five-second idle wait before the HUD starts fading.
        /// </summary>
        private GTA.Timer timerToFadeHUD;
        /// <summary>
        /// Lowers both alphas on every tick once the idle wait has passed.
        /// </summary>
        private GTA.Timer timerFadeHud;
        private GTA.Timer timerResetDecrementMultiplier;
        private GTA.Timer timerMultipleRoadKills;
        private GTA.Font screenFont;
        private RectangleF roadKillRect;
        private RectangleF scoreRect;
        private RectangleF multiplierRect;
        /// <summary>
        /// Both alphas stay within 0 to 180; 180 is the fully shown HUD and 0 for both skips
        /// drawing entirely.
        /// </summary>
        private int fontAlpha;
        private int rectAlpha;
        /// <summary>
        /// Set by a new kill and cleared by the next draw, so the road-kill and score text show red
        /// for one frame.
        /// </summary>
        private bool flashRed;
        private bool canSample;
        /// <summary>
        /// True once the current burst's start has been recorded; cleared when the one-second burst
        /// timer fires.
        /// </summary>
        private bool hasSampled;
        private int multiplier; 


        public RoadKill()
        {
            // Tick every 100 ms; each tick rescans all peds, so a kill is noticed within about
            // that delay.
            this.Interval = 100;
            this.timerToClearPedsList = new GTA.Timer(15000);
            this.timerToClearPedsList.Tick += this.RemoveDeadPeds_TimerTick;
            this.timerToClearPedsList.Start();
            this.timerToFadeHUD = new GTA.Timer(5000);
            this.timerToFadeHUD.Tick += this.WaitToFade_TimerTask;
            this.timerToFadeHUD.Start();
            // The fade timer is also started here, so the HUD fades from load until the first kill
            // restarts the idle wait.
            this.timerFadeHud = new GTA.Timer(1);
            this.timerFadeHud.Tick += this.DecreaseAlphas_TimerTick;
            this.timerFadeHud.Start();
            // Burst window; it is not started here, only restarted by each new kill, so it fires
            // one second after the last kill of a burst.
            this.timerMultipleRoadKills = new GTA.Timer(1000);
            this.timerMultipleRoadKills.Tick += this.CompareRoadKills_TimerTask;
            // Also not started here; only kills that raise the multiplier start it.
            this.timerResetDecrementMultiplier = new GTA.Timer(2000);
            this.timerResetDecrementMultiplier.Tick += this.DecreaseMultiplier_TimerTask;
            this.screenFont = new GTA.Font(0.025f, FontScaling.Pixel);
            this.fontAlpha = 180;
            this.rectAlpha = 180;
            this.screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 255, 255);
            // The three boxes share one row and sit left to right: score from 0.77 to 0.855, road
            // kill from 0.86 to 0.95, multiplier from 0.95 to 0.99.
            this.roadKillRect = new RectangleF(0.86f, 0.95f, 0.09f, 0.04f);
            this.scoreRect = new RectangleF(0.77f, 0.95f, 0.085f , 0.04f);
            this.multiplierRect = new RectangleF(0.95f, 0.95f, 0.04f, 0.04f);
            this.flashRed = false;
            this.canSample = true;
            this.hasSampled = false;
            this.multiplier = 1;
			
            // Only port 1 is probed; X360Pad does not try other ports.
            gamePad = new X360Pad(1);

            // The INI is looked up in the folder that holds the script file itself.
            int lastSlashIndex = Filename.LastIndexOf("\\");
            String scriptFolder = Filename.Remove(lastSlashIndex);

            IniFile settingsFile = new IniFile(scriptFolder + "\\RoadKillSettings.ini");
            ControllerParser parseController = new ControllerParser();

            // Gamepad bindings are parsed only if the pad is connected at this moment; otherwise
            // buttonMapping and buttonKeyList stay null, and CheckPad skips pad handling behind
            // the same connection check.
            if (gamePad.currentState.IsConnected)
            {
                // For example "LB, A" splits into "LB" and " A", and each piece is trimmed inside
                // StringToXboxButton. An empty setting splits into one empty string, which is
                // unrecognised and triggers the fallback.
                string[] buttonCombo = parseController.CheckForButtonCombo(settingsFile.IniReadValue("Controls-XBOX360", "DisplayButton").Trim());
                displayButtonArr = new Microsoft.Xna.Framework.Input.Buttons[buttonCombo.Count()];
                for (int i = 0; i < buttonCombo.Count(); i++)
                {
                    displayButtonArr[i] = parseController.StringToXboxButton(buttonCombo[i]);
                    // One unknown name discards the whole combo and replaces it with DPad down
                    // alone; the valid buttons parsed so far are dropped.
                    if (displayButtonArr[i] == ControllerParser.NoButton)
                    {
                        displayButtonArr = new Microsoft.Xna.Framework.Input.Buttons[1];
                        displayButtonArr[0] = parseController.StringToXboxButton("DPAD_DOWN");
                        Game.Console.Print(FullName.ToString() + " : Button key invalid, using " + displayButtonArr[0].ToString());
                        break;
                    }
                }
                buttonMapping = new Dictionary<Microsoft.Xna.Framework.Input.Buttons[], eActions>();
                buttonMapping.Add(displayButtonArr, eActions.Display);
                buttonKeyList = new List<Microsoft.Xna.Framework.Input.Buttons[]>(buttonMapping.Keys);
            }

            System.Windows.Forms.Keys key = parseController.StringToKeyboardKey(settingsFile.IniReadValue("Controls-Keyboard", "DisplayKey").Trim());

            // StringToKeyboardKey returns Keys.None, which is 0, when it cannot convert the text,
            // so any unconvertible setting falls back to NumPad0.
            if (key == 0)
            {
                key = parseController.StringToKeyboardKey("NumPad0");
                Game.Console.Print(FullName.ToString() + " : Keyboard key invalid, using " + key.ToString());
            }
            keyMapping = new Dictionary<System.Windows.Forms.Keys, eActions>();
            keyMapping.Add(key, eActions.Display);  

            this.KeyDown += RoadKill_KeyDown;
            this.Tick += RoadKill_Tick;
            // Drawing runs on its own per-frame event, separate from the 100 ms tick that updates
            // the counters.
            this.PerFrameDrawing += DrawScore_DrawTick;

        }

        /// <summary>
        /// Argument order is value, max, min. A value above max returns max and one below min
        /// returns min, e.g. Clamp(-2, 180, 0) gives 0 and Clamp(5, 100, 1) gives 5.
        /// </summary>
        public static T Clamp<T>(T value, T max, T min)
              where T : System.IComparable<T>
        {
            T result = value;
            if (value.CompareTo(max) > 0)
                result = max;
            if (value.CompareTo(min) < 0)
                result = min;
            return result;
        }

        private void DrawScore_DrawTick(object sender, GraphicsEventArgs e)
        {

            // Nothing is drawn once the fade has brought both alphas to 0.
            if (fontAlpha != 0 || rectAlpha != 0)
            {
                // flashRed is consumed here, so a kill turns the text red for exactly one drawn
                // frame before it returns to white.
                if (!flashRed)
                {
                    screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 255, 255);
                }

                else
                {
                    screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 0, 0);
                    flashRed = false;
                }
                // Each of the three items is a black rectangle at rectAlpha with right-aligned
                // text at fontAlpha.
                e.Graphics.Scaling = FontScaling.Pixel;
                e.Graphics.DrawRectangle(roadKillRect, System.Drawing.Color.FromArgb(rectAlpha, 0, 0, 0));
                e.Graphics.DrawText("Road Kill: " + pedsDead.ToString(), roadKillRect, TextAlignment.Right, screenFont);
                e.Graphics.Scaling = FontScaling.Pixel;
                e.Graphics.DrawRectangle(scoreRect, System.Drawing.Color.FromArgb(rectAlpha, 0, 0, 0));
                e.Graphics.DrawText("Score: " + score.ToString(), scoreRect, TextAlignment.Right, screenFont);

                // Multiplier colour: 1 white, 2 red, 3 green, 4 violet, 5 and above gold. The font
                // keeps this colour after drawing; the next frame resets it before the first text.
                switch (multiplier)
                {
                    case 1:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 255, 255);
                        break;
                    case 2:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 0, 0);
                        break;
                    case 3:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 0, 255, 0);
                        break;
                    case 4:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 238, 130, 238);
                        break;
                    case 5:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 215, 0);
                        break;
                    default:
                        screenFont.Color = System.Drawing.Color.FromArgb(fontAlpha, 255, 215, 0);
                        break;
                }
                e.Graphics.DrawRectangle(multiplierRect, System.Drawing.Color.FromArgb(rectAlpha, 0, 0, 0));
                e.Graphics.DrawText("X " + multiplier.ToString(), multiplierRect, TextAlignment.Right, screenFont);
            }
        }

        /// <summary>
        /// Stopping itself makes the wait one-shot; it only runs again when AddDeadPeds restarts it
        /// after a kill.
        /// </summary>
        private void WaitToFade_TimerTask(System.Object sender, System.EventArgs e)
        {
            this.timerToFadeHUD.Stop();

            this.timerFadeHud.Start();
        }

        /// <summary>
        /// Each tick takes 2 off both alphas and clamps them to 0 to 180, so 90 ticks take the HUD
        /// from 180 to hidden. The timer keeps running at 0 until a new kill stops it.
        /// </summary>
        private void DecreaseAlphas_TimerTick(System.Object sender, System.EventArgs e)
        {
            fontAlpha -= 2;
            rectAlpha -= 2;
            fontAlpha = Clamp(fontAlpha, 180, 0);
            rectAlpha = Clamp(rectAlpha, 180, 0);
        }


        /// <summary>
        /// Fires one second after the last kill; clearing hasSampled makes the next kill record a
        /// new burst start, so its killCount begins again at 1.
        /// </summary>
        private void CompareRoadKills_TimerTask(System.Object sender, System.EventArgs e)
        {
            this.timerMultipleRoadKills.Stop();
            canSample = true;
            hasSampled = false;
        }

        /// <summary>
        /// Integer halving rounded toward the larger half, one step every 2 s: 11 becomes 6, then
        /// 3, 2 and 1, where the timer stops itself. The clamp also caps the result at 100.
        /// </summary>
        private void DecreaseMultiplier_TimerTask(System.Object sender, System.EventArgs e)
        {
            multiplier -= (multiplier/2);
            multiplier = Clamp(multiplier, 100, 1);
            if (multiplier <= 1)
            {
                this.timerResetDecrementMultiplier.Stop();
            }
        }

        

        private void RoadKill_Tick(System.Object sender, System.EventArgs e)
        {
            this.CheckPad();
            this.PedRanOver();
        }

        private void PedRanOver()
        {
            // LastVehicle is the last vehicle the player used, so peds damaged by it still count
            // after the player has got out.
            Vehicle vehicle = Player.LastVehicle;

            if (vehicle != null)
            {
                this.AddDeadPeds(vehicle);
            }
        }


       /// <summary>
       /// A ped qualifies when aVehicle has damaged it, it is dead or below 25 health, and it is
       /// not already in listOfPeds. Each qualifying ped resets the HUD and burst timers, updates
       /// the multiplier and score, and is then listed.
       /// </summary>
       private void AddDeadPeds(Vehicle aVehicle)
			{
				foreach (Ped ped in World.GetAllPeds())
				{
					if(ped.HasBeenDamagedBy(aVehicle))
					{
						// A ped under 25 health counts at once, even if it survives.
						if(ped.isDead || ped.Health < 25)
						{
							if (!listOfPeds.Contains(ped))
							{
								//These Statements reset the timer to only show the HUD when idle
                                timerFadeHud.Stop();
                                // Stopping any fade in progress and restarting the five-second
                                // wait keeps the HUD fully visible while kills keep coming.
                                timerToFadeHUD.Stop();
                                timerToFadeHUD.Start();
                                // Restarting the one-second window on each kill keeps kills less
                                // than a second apart in one burst.
                                timerMultipleRoadKills.Stop();
                                timerMultipleRoadKills.Start();
                                if (canSample == false)
                                    canSample = true;
                                // The burst start is recorded before pedsDead increments: with a
                                // total of 10, the start is 10, this kill makes 11 and killCount
                                // is 1.
                                if (canSample == true && hasSampled == false)
                                {
                                    pedsDeadAtBurstStart = pedsDead;
                                    hasSampled = true;
                                }

                                flashRed = true;
                                fontAlpha = rectAlpha = 180;

                                pedsDead++;

                                // pedsDeadAtBurstStart is sampled once per burst, before the increment.
                                // killCount therefore counts kills since the burst began, so the
                                // first kill gives 1 and leaves the multiplier alone.
                                long killCount = pedsDead - pedsDeadAtBurstStart;
                                // Worked example from multiplier 1: a five-kill burst adds 0, 1,
                                // 2, 3 and 4, giving multipliers 1, 2, 4, 7 and 11 and scores
                                // 1+2+4+7+11 = 25; each later kill in the burst adds 4. Every
                                // raising kill restarts the two-second decay timer, so decay
                                // starts only after the raises stop.
                                if (killCount <= 5 && killCount >= 2)
                                {
                                    switch (killCount - 2)
                                    {
                                        case 0:
                                            multiplier += 1;
                                            this.timerResetDecrementMultiplier.Stop();
                                            this.timerResetDecrementMultiplier.Start();
                                            break;
                                        case 1:
                                            multiplier += 2;
                                            this.timerResetDecrementMultiplier.Stop();
                                            this.timerResetDecrementMultiplier.Start();
                                            break;
                                        case 2:
                                            multiplier += 3;
                                            this.timerResetDecrementMultiplier.Stop();
                                            this.timerResetDecrementMultiplier.Start();
                                            break;
                                        case 3:
                                            multiplier += 4;
                                            this.timerResetDecrementMultiplier.Stop();
                                            this.timerResetDecrementMultiplier.Start();
                                            break;
                                    }
                                }
                                if (killCount > 5)
                                {
                                    multiplier += 4;
                                    this.timerResetDecrementMultiplier.Stop();
                                    this.timerResetDecrementMultiplier.Start();
                                }

                                // The score gains the multiplier after it has been raised for this
                                // kill.
                                score += multiplier;
								
								// Listing the ped stops it from qualifying again on later scans.
								listOfPeds.Add(ped);
							}
						}
					}
				}	
			}

		    private void RemoveDeadPeds_TimerTick(object sender, EventArgs e)
		    {
			    // Only the most recently added ped is checked. If it is gone, or more than 100
			    // units from the player, the peds that are no longer in the world are dropped from
			    // the list. Bodies that remain stay in it, so they are not counted again.
			    if(listOfPeds.Count > 0)
			    {
				    // AddDeadPeds appends, so the last index holds the most recently counted ped.
				    Ped ped = listOfPeds[(listOfPeds.Count - 1)];
				    if(ped != null && ped.Exists())
				    {
					    // When the newest ped still exists within 100 units, nothing is removed,
					    // even if older entries no longer exist.
					    if(ped.Position.DistanceTo(Player.Character.Position) > 100)
					    {
						    listOfPeds.RemoveAll(p => p == null || !p.Exists());
						    return;
					    }
				    }
				    else{
					    listOfPeds.RemoveAll(p => p == null || !p.Exists());
				    }
			    }
		    }


		    //Keyboard triggered functions
		    private void RoadKill_KeyDown(object sender, GTA.KeyEventArgs e)
		    {
                // Same health cut-off as CheckPad; below it the display key does nothing.
                if (Player.Character.Health < -99)
                    return;
			    // The lookup uses KeyWithModifiers, so the key must be pressed with exactly the
			    // modifiers stored in the mapping; a plain NumPad0 binding does not match while
			    // Shift is held.
			    if(keyMapping.ContainsKey(e.KeyWithModifiers))
			    {
				    eActions action = keyMapping[e.KeyWithModifiers];
				    
				    switch(action)
				    {
                        case eActions.Display:
                            // Only opacity is restored; the fade timers stay as they are, so if a
                            // fade is already running the HUD starts fading again straight from
                            // 180.
                            rectAlpha = fontAlpha = 180;
						    break;
				    }
			    }		
		    }

		    //XBOX controller triggered functions
		    private void CheckPad()
	    	{
			    // IsConnected reads the last stored state, and GetPadState only refreshes it
			    // inside this branch.
			    if(gamePad.currentState.IsConnected)
			    {
                    if (Player.Character.Health < -99) // if player is dead stop
                        return;
				    gamePad.GetPadState();
				
				    // A combo fires only when all its buttons are down in the same poll; the inner
				    // loop clears buttonPressed and stops at the first button that is up, so an
				    // empty array never fires.
				    foreach(Microsoft.Xna.Framework.Input.Buttons[] buttonArray in buttonKeyList)
				    {
					    bool buttonPressed = false;
					    foreach(Microsoft.Xna.Framework.Input.Buttons aButton in buttonArray)
					    {
						    if(gamePad.currentState.IsButtonDown(aButton))
						    {
							    buttonPressed = true;
						    }
						    else
						    {
							    buttonPressed = false;
							    break;
						    }
					    }
					    if(buttonPressed)
					    {
						    eActions action = buttonMapping[buttonArray];
						    switch(action)
						    {
							    case eActions.Display:
								    rectAlpha = fontAlpha = 180;
								    break;
						    }
					    }
				    }
			    }
		}
		
	} // end of class

	/// <summary>
	/// Turns setting text into XNA gamepad buttons or Windows Forms keys, printing unrecognised
	/// names to the game console.
	/// </summary>
	public class ControllerParser
	{
		/// <summary>
		/// Sentinel returned for unrecognised names; the RoadKill constructor compares each parsed
		/// button against it to detect an invalid combo.
		/// </summary>
		internal const Microsoft.Xna.Framework.Input.Buttons NoButton = (Microsoft.Xna.Framework.Input.Buttons)(-1);

		public ControllerParser()
		{
		}
		
		public Microsoft.Xna.Framework.Input.Buttons StringToXboxButton(string potentialButton)
		{
			Microsoft.Xna.Framework.Input.Buttons tempButton = NoButton;
			
			// Names are matched case-sensitively after trimming, so "lb" is not recognised and
			// returns NoButton.
			switch(potentialButton.Trim())
			{
				case "LB":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.LeftShoulder;
					break;
				case "RB":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.RightShoulder;
					break;
				case "DPAD_UP":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.DPadUp;
					break;
				case "DPAD_DOWN":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.DPadDown;
					break;
				case "DPAD_LEFT":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.DPadLeft;
					break;
				case "DPAD_RIGHT":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.DPadRight;
					break;
				case "BACK":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.Back;
					break;
				case "START":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.Start;
					break;
				case "HOME":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.BigButton;
					break;
				case "Y":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.Y;
					break;
				case "X":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.X;
					break;
				case "B":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.B;
					break;
				case "A":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.A;
					break;
				case "LS":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.LeftStick;
					break;
				case "RS":
					tempButton = Microsoft.Xna.Framework.Input.Buttons.RightStick;
					break;
				default:
					Game.Console.Print("ControllerParsing : XBOX360 button not recognised, " + potentialButton + ", NOT VALID!");
					break;
					
			}
			return tempButton;
		}
		
		/// <summary>
		/// Conversion goes through KeysConverter, so names follow its text format, such as
		/// "NumPad0". Each of the three caught exceptions is logged and leaves the result at
		/// Keys.None, which the caller treats as invalid.
		/// </summary>
		public System.Windows.Forms.Keys StringToKeyboardKey(string potentialKey)
		{
			KeysConverter kc = new KeysConverter();
			System.Windows.Forms.Keys key = System.Windows.Forms.Keys.None;
			
			try
			{
				object temp = kc.ConvertFromString(potentialKey);
				if (temp != null)
					key = (System.Windows.Forms.Keys)temp;
			}
			catch (NotSupportedException)
			{
				Game.Console.Print("ControllerParsing: Keyboard button not recognised, " + potentialKey + ", NOT VALID!");
			}
			catch (FormatException)
			{
				Game.Console.Print("ControllerParsing: Keyboard button not recognised, " + potentialKey + ", NOT VALID!");
			}
			catch (ArgumentException)
			{
				Game.Console.Print("ControllerParsing: Keyboard button not recognised, " + potentialKey + ", NOT VALID!");
			}
	
			
			return key;
		}
		
		/// <summary>
		/// Splits on commas only; pieces keep their surrounding spaces and empty pieces are kept,
		/// e.g. "A,,B" gives three entries with an empty middle one.
		/// </summary>
		public string[] CheckForButtonCombo(string potentialCombo)
		{
			return potentialCombo.Split(',');
		}
		
	}
	
	/// <summary>
	/// Wraps one XNA gamepad slot chosen at construction and caches its last polled state in
	/// currentState.
	/// </summary>
	public class X360Pad
	{
		public GamePadState currentState;
		/// <summary>
		/// Stays -1 when the requested pad is not connected at construction; GetPadState then only
		/// logs and currentState is never refreshed.
		/// </summary>
		private int connectedPort = -1;
		
		public X360Pad(int portToConnect)
		{
			// Check Port 1
			switch(portToConnect)
			{
                case 1:
                    // Only the requested port is probed. An unconnected pad on ports 1 to 4 leaves
                    // currentState at its default, whose IsConnected is false, and prints no
                    // console message.
                    GamePadState padStateOne = GamePad.GetState(PlayerIndex.One);
                    if (padStateOne.IsConnected)
                    {
                        currentState = GamePad.GetState(PlayerIndex.One);
                        connectedPort = portToConnect;
                        return;
                    }
                    break;
                 
                // Check Port 2
                case 2:
                    GamePadState padStateTwo = GamePad.GetState(PlayerIndex.Two);
                    if (padStateTwo.IsConnected)
                    {
                        currentState = GamePad.GetState(PlayerIndex.Two);
                        connectedPort = portToConnect;
                        return;
                    }
                    break;
                 
                // Check Port 3
                case 3:
                    GamePadState padStateThree = GamePad.GetState(PlayerIndex.Three);
                    if (padStateThree.IsConnected)
                    {
                        currentState = GamePad.GetState(PlayerIndex.Three);
                        connectedPort = portToConnect;
                        return;
                    }
                    break;
                 
                // Check Port 4
                case 4:
                    GamePadState padStateFour = GamePad.GetState(PlayerIndex.Four);
                    if (padStateFour.IsConnected)
                    {
                        currentState = GamePad.GetState(PlayerIndex.Four);
                        connectedPort = portToConnect;
                        return;
                    }
                    break;
                 
                default:
                    Game.Console.Print("X360Pad : Port " + portToConnect.ToString() + " is not Connected");
                    break;
			}		
		}
		
		/// <summary>
		/// Refreshes currentState from the port chosen in the constructor; CheckPad calls it before
		/// reading any button state.
		/// </summary>
		public void GetPadState()
		{
			switch(connectedPort)
			{
                case 1:
                    currentState = GamePad.GetState(PlayerIndex.One);
                    break;

                case 2:
                    currentState = GamePad.GetState(PlayerIndex.Two);
                    break;

                case 3:
                    currentState = GamePad.GetState(PlayerIndex.Three);
                    break;

                case 4:
                    currentState = GamePad.GetState(PlayerIndex.Four);
                    break;

                default:
                    Game.Console.Print("X360Pad : Cannot get state of controller");
                    break;
			}
		}
	}

} // end of TalviDex
