/*
 * Builds every menu screen of the racing game on one shared GUI tree and routes their clicks into
 * the game and the engine. Each Create method starts with Gui.Reset, adds buttons, labels, images
 * and check boxes to Gui.MainElement or to nested GUIElement panels, and all of them except
 * CreateFirstLoadMenu then record a screen number in Game.MenuState. Back reads that number to
 * choose which screen to rebuild, so a screen that Back should leave must set it. Option handlers
 * write straight into Engine.Options, which Back saves when leaving the options screens. The
 * challenge and single race paths load a track and a car into the engine before StartRace creates
 * a RaceManager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GUI;
using Car_Engine;

using Android.OS;
using Android.App;
using Android.Content;
using System.Threading;

namespace XNA_Car_Game
{
    /// <summary>
    /// Holds the game, engine and GUI it works on. Apart from these it keeps only two labels that
    /// event handlers update after their screen has been built.
    /// </summary>
    class MenuOptions
    {
        /// <summary>
        /// Game1 instance whose shared selection state (MenuState, RaceMod, SelectChallenge,
        /// SelectTrack, SelectCar, Car) the screens read and write. Several buttons are wired
        /// straight to its handlers.
        /// </summary>
        public  Game1 Game;
        /// <summary>
        /// Engine whose Options, loaded track, car list, race manager, camera mode and draw flags
        /// the screens read and change.
        /// </summary>
        public  EngineMain Engine;
        /// <summary>
        /// GUI whose MainElement receives each screen's elements after Reset.
        /// </summary>
        public  GUI.GUI Gui;

        /// <summary>
        /// Set by CreateReplayMenu and rewritten by ReplaySpeedChange. It has no text until the
        /// replay scroll bar first raises its change event.
        /// </summary>
        GUI.Lable ReplaySpeedLable;
        /// <summary>
        /// Set by CreateOptionsControlsMenu before its first SteeringWheelOrderChange call, which
        /// writes the current wheel order into it.
        /// </summary>
        GUI.Lable SteeringWheelOrder;

        /// <summary>
        /// Only stores the three references. No screen exists until one of the Create methods is
        /// called.
        /// </summary>
        public MenuOptions(Game1 _Game, EngineMain _Engine, GUI.GUI _Gui)
        {
            Game = _Game;
            Engine = _Engine;
            Gui = _Gui;
        }
    
//Creator

        public void CreateMainMenu()
        { Gui.Reset();

            // Main menu, screen state 0. Four stacked buttons lead to challenge mode, single race,
            // options and exit, and a panel on the right lists full-version features above a store
            // button.
            Button B;
            Lable L;
            Image I;
            GUIElement GE;

            B = new Button();
            B.Rectangle.X.Type = GUIValueTypes.Center;
            // Y starts at 1/3 - 1/20, about 0.283. The next two buttons add 1/9 each, giving about
            // 0.394 and 0.506, so with a height of 0.1 there is a gap of about 0.011 between them.
            // Exit sits lower, at 2/3 - 1/20, about 0.617.
            B.Rectangle.Position = new Vector2(-0.18f, 1f / 3f - 1f / 20f);
            B.Rectangle.Size = new Vector2(1f / 3f, 1f / 10f);
            // Resizing and dragging are switched off, as for nearly every fixed button in this
            // class.
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Challenge";
            // Sets RaceMod to 1 and opens the challenge grid.
            B.ClickLeftEvent += EnterChallengeMod;
            Gui.MainElement.Add(B);
          
            B = new Button();
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Rectangle.Position = new Vector2(-0.19f, 1f / 3f - 1f / 20f + 1f / 9f);
            B.Rectangle.Size = new Vector2(1f / 3f, 1f / 10f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Single race";
            // Sets RaceMod to 2 and opens track selection.
            B.ClickLeftEvent +=  EnterSingleRaceMod ;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Rectangle.Position = new Vector2(-0.2f, 1f / 3f - 1f / 20f + 2f / 9f);
            B.Rectangle.Size = new Vector2(1f/3f, 1f/10f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Options";
            // Options and Exit are handled by Game1 methods rather than by this class.
            B.ClickLeftEvent += Game.Options;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Rectangle.Position = new Vector2(-0.21f, 2f/3f - 1f/20f);
            B.Rectangle.Size = new Vector2(1f / 3f, 1f / 10f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Exit";
            B.ClickLeftEvent += Game.Exit;
            Gui.MainElement.Add(B);

            // Panel spanning 0.625 to 0.875 across and 0.25 to 0.75 down. Its children are added
            // to it rather than to MainElement, at Y 0, 0.2, 0.4, 0.6 and 0.8.
            GE = new GUIElement();
            GE.Rectangle.Size = new Vector2(0.25f, 0.5f);
            GE.Rectangle.Position = new Vector2(0.625f, 0.25f);
            Gui.MainElement.Add(GE);
           
            I = new Image();
            // Game.Pixel supplies the texture for every plain colour block in this class. The
            // Color tint gives the shade, and alpha 100 makes this backdrop see-through.
            I.Texture = Game.Pixel;
            I.Rectangle.Size = new Vector2(1f, 1f);
            I.Color = new Color(0, 0, 0, 100);
            GE.Add(I);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "-No Ads";
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.2f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "-All Challenges";
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.4f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "-All Cars";
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.6f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "-All Tracks";
            GE.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.8f);
            B.Rectangle.Size = new Vector2(1f, 0.2f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Text = "Buy full version";
            
            B.ClickLeftEvent += delegate(GUIElement _e) { Intent i = new Intent(Intent.ActionView); 
                                                        i.SetData(Android.Net.Uri.Parse("market://details?id=" + "YOUR_FULL_VERSION_PACKAGE_ID"));
                                                        Game1.Activity.StartActivity(i); };
            GE.Add(B);

            // Back has no case for state 0, so calling it on this screen does nothing.
            Game.MenuState = 0;

        }

        public void CreateChallengeMenu()
        {
            // Challenge grid, state 6. Back from here rebuilds the main menu.
            Gui.Reset();

            Button B;

            // Builds a grid of two rows of seven buttons: j runs from 1 to 2. That gives 14
            // challenge slots numbered 0 to 13, left to right and then top to bottom.
            int n = 0;
            for (int j = 1; j < 3; j++)
            {
                for (int m = 0; m < 7; m++)
                {
                    B = new Button();
                    // For column m and row j, X = 1/28 + m/7 and Y = 1/9 + j/3. Slot 0 (m 0, j 1)
                    // lands at about (0.036, 0.444) and slot 13 (m 6, j 2) at about (0.893,
                    // 0.778). Each button is 1/14 wide, half a column, and 1/8 high.
                    B.Rectangle.Position = new Vector2(1f / (4f * 7f) + m / 7f, 1f / (3f * 3f) + j / 3f);
                    B.Rectangle.Size = new Vector2(1f / (2f * 7f), 1f / (2f * (3f + 1f)));
                    B.Resizer.Resizeble = false;
                    B.Mover.Moveble = false;

                    // Slots numbered up to ChallengeOpen show their number and the rest show Lock.
                    // For example, ChallengeOpen 2 leaves slots 0, 1 and 2 open and 3 to 13
                    // locked.
                    if (Game.GameState.ChallengeOpen >= n)
                    {
                        // The text is the only link to the challenge number. SelectChallenge
                        // parses it back with int.Parse, so it must stay the bare number.
                        B.Text = "" + n;
                    }
                    else
                    {
                        B.Text = "Lock";
                    }

                    // Every slot, locked or not, gets the same handler, and SelectChallenge tells
                    // them apart by their text.
                    B.ClickLeftEvent += SelectChallenge;
                    Gui.MainElement.Add(B);

                    n++;
                }
            }
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0.775f, 0.1f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Back";
            // Back with state 6 returns to the main menu.
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            Game.MenuState = 6;
        }

        /// <summary>
        /// Loads the picked challenge's track and car into the engine and opens its detail screen.
        /// Locked slots return at once, and numbers 4 and above open the lite-version screen
        /// instead, so only challenges 0 to 3 reach the loading steps.
        /// </summary>
        public void SelectChallenge(GUIElement _Element)
        {
            if (((Button)_Element).Text == "Lock")
                return;

            // Only numeric texts get this far, because the Lock text returned above.
            int SelectChallenge = int.Parse(((Button)_Element).Text);
            if (SelectChallenge >= 4)
            {
                CreateLiteVersionMenu();
                return;
            }

            // Must be stored before CreateSelectChallengeMenu, which reads it for the laps and
            // target time labels, and before StartRace, which reads it for laps and direction.
            Game.SelectChallenge = SelectChallenge;

            // The engine's race car list is replaced with a new empty list before the challenge
            // car is loaded.
            Engine.RaceCars = new List<Car>();
            // The track is loaded first because SetCarToStart below is called on Engine.Track.
            Engine.LoadTrack(Game.Challenges.LChallenges[SelectChallenge].Map);
            Game.SelectTrack = Game.Challenges.LChallenges[SelectChallenge].Map;
            // Game.Car is set before LookAtCar and before the detail screen, which reads its
            // Physics for the power, mass, drive, aerodynamics and downforce labels.
            Game.Car = Engine.LoadCar(Game.Challenges.LChallenges[SelectChallenge].Car);
            Game.SelectCar = Game.Challenges.LChallenges[SelectChallenge].Car;
            Engine.LookAtCar = Game.Car;
            // Moves the new car's physics to the loaded track's start before the preview screen is
            // shown.
            Engine.Track.SetCarToStart(Game.Car.Physics, true);

            CreateSelectChallengeMenu();
        }

        /// <summary>
        /// Challenge detail screen, state 7. It shows the challenge's laps and target time and the
        /// car's figures, offers a traction control toggle with Start and Back, and switches the
        /// engine to a preview with physics paused. It reads Game.SelectChallenge and Game.Car, so
        /// both must be set first, as SelectChallenge does.
        /// </summary>
        public void CreateSelectChallengeMenu()
        {
            Gui.Reset();

            Button B;
            Image I;
            Lable L;

            // A dark strip (alpha 201) runs down the left quarter behind the info labels, and a
            // lighter band (alpha 100) crosses the top of the rest behind the buttons. The car and
            // track selection screens use the same two blocks.
            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 201);
            I.Rectangle.Size = new Vector2(0.25f, 1f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 100);
            I.Rectangle.Position = new Vector2(0.25f, 0f);
            I.Rectangle.Size = new Vector2(0.75f, 0.25f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .1f);
            L.Text = "Laps: " + Game.Challenges.LChallenges[Game.SelectChallenge].Laps;
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .2f);
            L.Text = "Target time: " + Game.Challenges.LChallenges[Game.SelectChallenge].TargetTime;
            Gui.MainElement.Add(L);            

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.012f, .3f);
            L.Text = "Car:";
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.5f);
            // Drive is an int compared with CarDrive values cast to int. A value matching none of
            // the three cases leaves this label without text, and it is still added.
            switch (Game.Car.Physics.Drive)
            {
                case (int)CarDrive.FourWheels:
                    L.Color = Color.Yellow;
                    L.Text = "Drive: four-wheel";
                    break;
                case (int)CarDrive.FrontWheels:
                    L.Color = Color.Green;
                    L.Text = "Drive: front-wheel";
                    break;
                case (int)CarDrive.RearWheelsTC:
                    L.Color = Color.Red;
                    L.Text = "Drive: rear-wheel Rec. T.C. On";
                    break;
            }
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .6f);
            L.Text = "Power: " + Game.Car.Physics.EnginePower + " hp";
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .7f);
            L.Text = "Mass: " + Game.Car.Physics.M + " kg";
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .8f);
            L.Text = "Aerodynamics: " + Game.Car.Physics.AirResistance;
            Gui.MainElement.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.01f, .9f);
            L.Text = "Downforce: " + Game.Car.Physics.AirDownForce;
            Gui.MainElement.Add(L);

            CheckBox TC;
            TC = new CheckBox();
            TC.Text = "Traction control ";
            
            TC.Rectangle.Position = new Vector2(0.01f, .4f);
            TC.Rectangle.Width.Units = GUIValueUnits.Pixel;
            TC.Rectangle.Height.Units = GUIValueUnits.Pixel;
            TC.Checked = Engine.Options.TrackQualityLavel == 2;
            TC.CheckedChangeEvent += TractionControlChange;
            TC.Checked = Engine.Options.TractionControl;
            // The handler is attached before Checked is set, and TractionControlChange is then
            // called directly with the saved option. This keeps the car's physics and the option
            // in agreement whether or not setting Checked raises the event.
            TractionControlChange(TC, Engine.Options.TractionControl);
            TC.Mover.Moveble = false;
            Gui.MainElement.Add(TC);

            // Game1 keeps a reference to this Start button as ButtonSelect.
            Game.ButtonSelect = B = new Button();
            B.Rectangle.Position = new Vector2(0.8125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Start";
            // In RaceMod 1, StartRace builds the race from this challenge's laps and direction.
            B.ClickLeftEvent += StartRace;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.3125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Back";
            // Back with state 7 rebuilds the challenge grid.
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);         
           
            Game.MenuState = 7;
            // Preview flags: physics updates are paused, the track is drawn and the camera
            // updated, car controls, speed and time, and the minimap are not drawn, and
            // ProjCarSelectMod and CameraTrackLook are turned on.
            Engine.UpdatePhysics = false;
            Engine.DrawTrack = true;
            Engine.UpdateCamera = true;
            Engine.DrawCarControls = false;
            Engine.DrawCarSpeedTime = false;
            Engine.ProjCarSelectMod = true;
            Engine.CameraTrackLook = true;
            Engine.DrawMiniMap = false;
        }
                
        /// <summary>
        /// Full-screen message, state 11, drawn over a black image with alpha 200. Its Continue
        /// button calls Back, which for state 11 builds the challenge result screen.
        /// </summary>
        public void CreateAllChallengeCompliteMenu()
        {
            Gui.Reset();

            Button B;
            Image IM;
            Lable L;

            IM = new Image();
            IM.Texture = Game.Pixel;
            IM.Rectangle.Size = new Vector2(1f, 1f);
            IM.Color = new Color(0, 0, 0, 200);
            Gui.MainElement.Add(IM);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.3f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "Congratulations!!! You completed all the challenges.";
            Gui.MainElement.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.6f);
            B.Rectangle.Size = new Vector2(0.1f, 0.1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Text = "Continue";
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);
            
            Game.MenuState = 11;

        }

        /// <summary>
        /// Screen for state 12, reached from SelectChallenge for challenge numbers 4 and above.
        /// Continue calls Back, which sends state 12 to the main menu.
        /// </summary>
        public void CreateLiteVersionMenu()
        {
            Gui.Reset();

            Button B;
            Image IM;
            Lable L;

            IM = new Image();
            IM.Texture = Game.Pixel;            
            IM.Rectangle.Size = new Vector2(1f, 1f);
            IM.Color = new Color(0, 0, 0, 200);
            Gui.MainElement.Add(IM);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0f,0.3f);
            L.Rectangle.X.Type= GUIValueTypes.Center;
            L.Text = "In lite version only 3 challenges available :(";
            Gui.MainElement.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.6f);
            B.Rectangle.Size = new Vector2(0.15f, 0.1f); 
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Text = "Continue";
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.8f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Text = "Buy full version";

            // Starts the same store intent as the main menu's panel button.
            B.ClickLeftEvent += delegate(GUIElement _e) { Intent i = new Intent(Intent.ActionView);
                                                        i.SetData(Android.Net.Uri.Parse("market://details?id=" + "YOUR_FULL_VERSION_PACKAGE_ID"));
                                                        Game1.Activity.StartActivity(i); };
            Gui.MainElement.Add(B);

            Game.MenuState = 12;
        }

        /// <summary>
        /// Car selection, state 2. It indexes Engine.Cars.Prizes with Game.SelectCar and reads
        /// Game.Car for the figures, so both must be valid when it is called. The arrow, Buy and
        /// Back buttons go to Game1 handlers, while Select starts the race through StartRace.
        /// </summary>
        public void CreateSelectCarMenu()
        {
            Gui.Reset();

            Button B;
            Image I;
            
            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 201);
            I.Rectangle.Size = new Vector2(0.25f, 1f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 100);
            I.Rectangle.Position = new Vector2(0.25f, 0f);
            I.Rectangle.Size = new Vector2(0.75f, 0.25f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.3125f, 0.625f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "<<<";
            // The arrows call Game1's CarSelectMinus and CarSelectPlus, which change the selection
            // outside this class.
            B.ClickLeftEvent += Game.CarSelectMinus;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.8125f, 0.625f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = ">>>";
            B.ClickLeftEvent += Game.CarSelectPlus;
            Gui.MainElement.Add(B);

            // Game1 keeps this Select button as ButtonSelect, and the Buy button below as
            // ButtonBuyCar.
            Game.ButtonSelect = B = new Button();
            B.Rectangle.Position = new Vector2(0.8125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Select";
            B.ClickLeftEvent += StartRace;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.3125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Back";
            // This Back button calls Game.CarBack rather than this class's Back.
            B.ClickLeftEvent += Game.CarBack;
            Gui.MainElement.Add(B);

            Game.ButtonBuyCar = B = new Button();
            B.Rectangle.Position = new Vector2(0.67f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Buy";
            B.ClickLeftEvent += Game.CarBuy;
            Gui.MainElement.Add(B);

            // Left-hand panel from 0 to 0.25 across and 0.1 to 0.6 down that holds the money,
            // price, car figures and traction control box.
            GUIElement CarState = new GUIElement();
            CarState.Rectangle.Position = new Vector2(0f, 0.1f);
            CarState.Rectangle.Size = new Vector2(0.25f, 0.5f);            
            Gui.MainElement.Add(CarState);

            Lable L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0f);
            L.Text = "Money: " + Game.GameState.Money;
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.11f, 0.1f);
            // The price is looked up by the selected car's index in Engine.Cars.Prizes.
            L.Text = "Car cost: " + Engine.Cars.Prizes[Game.SelectCar];
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.11f, 0.3f);
            L.Text = "Power: " + Game.Car.Physics.EnginePower + " hp";
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.11f, 0.4f);
            L.Text = "Mass: " + Game.Car.Physics.M + " kg";
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.11f, 0.5f);
            L.Text = "Aerodynamics: " + Game.Car.Physics.AirResistance;
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.11f, 0.6f);
            L.Text = "Downforce: " + Game.Car.Physics.AirDownForce;
            CarState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.0f, 0.7f);
            switch (Game.Car.Physics.Drive)
            {
                case (int)CarDrive.FourWheels:
                    L.Color = Color.Yellow;
                    L.Text = "Drive: four-wheel";
                    break;
                case (int)CarDrive.FrontWheels:
                    L.Color = Color.Green;
                    L.Text = "Drive: front-wheel";
                    break;
                case (int)CarDrive.RearWheelsTC:
                    L.Color = Color.Red;
                    L.Text = "Drive: rear-wheel Rec. T.C. On";
                    break;
            }
            CarState.Add(L);

            CheckBox TC;            
            TC = new CheckBox();
            TC.Text = "Traction control ";
            TC.Rectangle.Position = new Vector2(0.11f, .85f);
            TC.Rectangle.Width.Units = GUIValueUnits.Pixel;
            TC.Rectangle.Height.Units = GUIValueUnits.Pixel;
            TC.Checked = Engine.Options.TrackQualityLavel == 2;
            TC.CheckedChangeEvent += TractionControlChange;
            TC.Checked = Engine.Options.TractionControl;
            // As on the challenge screen, this direct call brings the car's physics in line with
            // the saved option.
            TractionControlChange(TC, Engine.Options.TractionControl);
            TC.Mover.Moveble = false;            
            CarState.Add(TC);           

            // Back with state 2 rebuilds track selection.
            Game.MenuState = 2;
        }

        /// <summary>
        /// Track selection, state 1, for single races. The arrows and Select go to Game1 handlers.
        /// The left panel lists the gold, silver and bronze time and prize from
        /// Engine.Tracks.TracksState[Game.SelectTrack], so SelectTrack must be a valid index there.
        /// </summary>
        public void CreateSelectMapMenu()
        {
            Gui.Reset();

            Button B;
            Lable L;
            Image I;

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 201);
            I.Rectangle.Size = new Vector2(0.25f, 1f); 
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);
            
            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 100);
            I.Rectangle.Position = new Vector2(0.25f, 0f);
            I.Rectangle.Size = new Vector2(0.75f, 0.25f); 
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.3125f, 0.625f);
            B.Rectangle.Size = new Vector2(1f/ 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "<<<";
            B.ClickLeftEvent += Game.MapSelectMinus;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.8125f, 0.625f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = ">>>";
            B.ClickLeftEvent += Game.MapSelectPlus;
            Gui.MainElement.Add(B);

            Game.ButtonSelect = B = new Button();
            B.Rectangle.Position = new Vector2(0.8125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Select";
            // Select calls Game.MapSelect, and Back calls Game.MapBack, not this class's Back.
            B.ClickLeftEvent += Game.MapSelect;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.3125f, .04f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Back";
            B.ClickLeftEvent += Game.MapBack;
            Gui.MainElement.Add(B);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.3125f, .205f);
            L.Text = "Play challange mod to unlock new maps.";
            Gui.MainElement.Add(L);

            // Medal targets panel. The time trial result screen builds the same label layout in
            // its right column.
            GUIElement TrackState = new GUIElement();
            TrackState.Rectangle.Position = new Vector2(0f, 0.1f);
            TrackState.Rectangle.Size = new Vector2(0.25f, 0.5f);
            Gui.MainElement.Add(TrackState);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0f);
           
            L.Text = "Track targets: ";
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.1f);
            L.Text = "Gold: ";
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.2f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].GoldTime;
           TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.3f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].GoldPrize;
           TrackState.Add(L);


            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.4f);
            L.Text = "Silver: ";
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.5f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].SilverTime;
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.6f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].SilverPrize;
            TrackState.Add(L);
            
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.7f);
            L.Text = "Bronze: ";
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.8f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime;
            TrackState.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.9f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].BronzePrize;
            TrackState.Add(L);

            // MenuState is recorded as 1 before MapSelectChangeTrack runs, so that Game1 method
            // sees this screen's state already set.
            Game.MenuState = 1;
            Game.MapSelectChangeTrack();
        }        

        /// <summary>
        /// In-race overlay, state 3, with translucent Back and Restart buttons in the top right.
        /// When DrawMenuButtons is off, the buttons are still added but hidden.
        /// </summary>
        public void CreateRaceMenu()
        {
            Gui.Reset();

            Button B;
        
            B = new Button();
            B.Rectangle.Position = new Vector2(0.75f, 0f);
            B.Rectangle.Size = new Vector2(1f/ 8f, 1f/ 8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Back";
            B.ClickLeftEvent += Back;
            // Alpha 70 makes the button mostly see-through over the race view.
            B.Color = new Color(255, 255, 255, 70);
            if (!Engine.Options.DrawMenuButtons)
                B.Visible = false;
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.875f, 0f);
            B.Rectangle.Size = new Vector2(1f / 8f, 1f / 8f); 
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Restart";
            // Restart runs StartRace again, which calls Game.RaceStart and builds a new
            // RaceManager for the current mode.
            B.ClickLeftEvent += StartRace;
            B.Color = new Color(255, 255, 255, 70);
            if (!Engine.Options.DrawMenuButtons)
                B.Visible = false;
            Gui.MainElement.Add(B);
          
            // Back with state 3 returns to the challenge detail screen in RaceMod 1 and otherwise
            // calls Game.CarSelectChangeCar.
            Game.MenuState = 3;
        }

        /// <summary>
        /// Challenge result screen, state 8. Replay, Main menu and Challenges buttons sit along the
        /// top right, and a centred panel shows the race time, target time, a pass or fail line and
        /// a new-map note. Back has no case for state 8.
        /// </summary>
        public void CreateRaceEndChallengeMenu()
        {
            Gui.Reset();

            Button B;
            Lable L;
            Image I;
            GUIElement GE;

            B = new Button();
            B.Rectangle.Position = new Vector2(0.625f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Replay";
            // The anonymous handlers drop the clicked element and call the creator with no
            // argument.
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateReplayMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();            
            B.Rectangle.Position = new Vector2(0.75f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Main menu";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateMainMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.875f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Challenges";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateChallengeMenu(); };
            Gui.MainElement.Add(B);

            // Centred panel half the screen wide and high. A white line at 0.1 separates the
            // Results title from the figures below it.
            GE = new GUIElement();
            GE.Rectangle.X.Type = GUIValueTypes.Center;
            GE.Rectangle.Y.Type = GUIValueTypes.Center;
            GE.Rectangle.Size = new Vector2(0.5f,0.5f);
            Gui.MainElement.Add(GE);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 100);
            I.Rectangle.Size = new Vector2(1f, 1f);
            GE.Add(I);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = Color.White;
            I.Rectangle.Position = new Vector2(0f, 0.1f);
            I.Rectangle.Size = new Vector2(1f, 0.01f);
            GE.Add(I);

            L = new Lable();
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "Results";
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.1f);
            L.Text = "Time:        " + Game.RaceTime;
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.2f);
            L.Text = "Target time: " + Game.ChallengeTargetTime;
            GE.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.3f);
            // The verdict depends only on Game.ChallengeComplite; it is read here, not worked out.
            if (Game.ChallengeComplite)
                L.Text = "Challenge complite";
            else
                L.Text = "Challenge failed";
            GE.Add(L);

            // Added only when Game.NewMapOpen is true, in red at 0.4.
            if (Game.NewMapOpen)
            {
                L = new Lable();
                L.Rectangle.Position = new Vector2(0.1f, 0.4f);
                L.Text = "New map open!";
                L.Color = Color.Red;
                GE.Add(L);
            }

            Game.MenuState = 8;
        }

        /// <summary>
        /// Single race result screen, state 9. It has the same top-right buttons, except that Race
        /// menu returns to track selection. The centred panel holds a title strip, a left column
        /// with this race and the saved result for the track, and a right column with the track's
        /// medal targets. Back has no case for state 9.
        /// </summary>
        public void CreateRaceEndTimeTrialMenu()
        {
            Gui.Reset();

            Button B;
            Lable L;
            Image I;
            GUIElement GE;

            B = new Button();
            B.Rectangle.Position = new Vector2(0.625f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Replay";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateReplayMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.75f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Main menu";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateMainMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.875f, 0f);
            B.Rectangle.Size = new Vector2(0.125f, 0.125f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Race menu";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateSelectMapMenu(); };
            Gui.MainElement.Add(B);

            GE = new GUIElement();
            GE.Rectangle.X.Type = GUIValueTypes.Center;
            GE.Rectangle.Y.Type = GUIValueTypes.Center;
            GE.Rectangle.Size = new Vector2(0.5f, 0.5f);
            Gui.MainElement.Add(GE);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = new Color(0, 0, 0, 100);
            I.Rectangle.Size = new Vector2(1f, 1f);
            GE.Add(I);


        /////// 1

            GUIElement Up = new GUIElement();
            // Title strip across the top tenth of the panel, with a white bar filling its lowest
            // tenth.
            Up.Rectangle.Size = new Vector2(1f, 0.1f);
            GE.Add(Up);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = Color.White;
            I.Rectangle.Position = new Vector2(0f, 0.9f);
            I.Rectangle.Size = new Vector2(1f, 0.1f);
            Up.Add(I);


            L = new Lable();
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "Results";
            Up.Add(L);
            

        /////// 2
            GUIElement Left = new GUIElement();
            // Left column: the left half below the title, with a thin white line (X 0.99, width
            // 0.02) along its right edge.
            Left.Rectangle.Size = new Vector2(0.5f,0.9f);
            Left.Rectangle.Position = new Vector2(0f,0.1f);
            GE.Add(Left);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = Color.White;
            I.Rectangle.Position = new Vector2(0.99f, 0f);
            I.Rectangle.Size = new Vector2(0.02f, 1f);
            Left.Add(I);


            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.1f);
            L.Text = "Time: " + Game.RaceTime;
            Left.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.2f);
            L.Text = "Place: " + Game.RacePlace;
            Left.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.3f);
            // Prints the money followed by the prize in brackets. Money 500 and Prize 100 give
            // "Money: 500 (+100 )".
            L.Text = "Money: " + Game.GameState.Money + " (+" + Game.Prize + " )";
            Left.Add(L);

            I = new Image();
            I.Texture = Game.Pixel;
            I.Color = Color.White;
            I.Rectangle.Position = new Vector2(0f, 0.45f);
            I.Rectangle.Size = new Vector2(1f, 0.01f);
            Left.Add(I);


            L = new Lable();
            L.Rectangle.Position = new Vector2(0f, 0.5f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            L.Text = "Track results";
            Left.Add(L);

            // Searches the saved MapTimes for entries on the selected track, and each match adds
            // its time and place at Y 0.6 and 0.7. With no match those two lines are absent, and
            // with several matches their labels share the same spots.
            for (int i = 0; i < Game.GameState.MapTimes.Count; i++)
            {
                if (Game.GameState.MapTimes[i].Map == Game.SelectTrack)
                {
                    L = new Lable();
                    L.Rectangle.Position = new Vector2(0.1f, 0.6f);
                    L.Text = "Time: " + Game.GameState.MapTimes[i].Time;
                    Left.Add(L);

                    L = new Lable();
                    L.Rectangle.Position = new Vector2(0.1f, 0.7f);
                    L.Text = "Place: " + Game.GameState.MapTimes[i].Place;
                    Left.Add(L);
                    
                }
            }



        /////// 3
            GUIElement Right = new GUIElement();
            // Right column: the right half below the title, holding the selected track's medal
            // targets.
            Right.Rectangle.Size = new Vector2(0.5f, 0.9f);
            Right.Rectangle.Position = new Vector2(0.5f, 0.1f);
            GE.Add(Right);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0f);
            L.Text = "Track targets: ";
            Right.Add(L);

            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.1f);
            L.Text = "Gold: ";
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.2f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].GoldTime;
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.3f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].GoldPrize;
            Right.Add(L);


            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.4f);
            L.Text = "Silver: ";
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.5f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].SilverTime;
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.6f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].SilverPrize;
            Right.Add(L);
            
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.7f);
            L.Text = "Bronze: ";
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.8f);
            L.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime;
            Right.Add(L);
            
            L = new Lable();
            L.Rectangle.Position = new Vector2(0.1f, 0.9f);
            L.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].BronzePrize;
            Right.Add(L);

            Game.MenuState = 9;
        }
        
        /// <summary>
        /// Replay controls, state 10. Six untitled buttons on the left edge set Engine.CameraMod,
        /// Back sits in the top-left corner, and a full-height scroll bar on the right sets the
        /// replay speed, which ReplaySpeedLable shows.
        /// </summary>
        public void CreateReplayMenu()
        {
            Gui.Reset();

            Button B;
            ScrollBar SB;
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.4f);
            B.Rectangle.Size = new Vector2(1f/20f, 1f/10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            // Camera mode by row: 0.4 sets 3, 0.5 sets 4, 0.6 sets 5, 0.7 sets 0, 0.8 sets 1 and
            // 0.9 sets 2.
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 3; };
            Gui.MainElement.Add(B);
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.5f);
            B.Rectangle.Size = new Vector2(1f/20f, 1f/10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 4; };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.6f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f/10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 5; };
            Gui.MainElement.Add(B);


            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.7f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f / 10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 0; };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.8f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f / 10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 1; };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.9f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f / 10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += delegate(GUIElement _e) { Engine.CameraMod = 2; };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f/10f);
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            Gui.MainElement.Add(B);

            // Back button in the top-left cell. Back for state 10 resets ReplaySpeed to 1 before
            // leaving.
            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0f);
            B.Rectangle.Size = new Vector2(1f / 20f, 1f/10f);
            B.Text = "Back";
            B.Mover.Moveble = false;
            B.Resizer.Resizeble = false;
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            ReplaySpeedLable = new Lable();
            // Both axes use BeforeEnd, and the X offset of 1/20 equals the scroll bar's width.
            ReplaySpeedLable.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Position = new Vector2( 1f/20f,0f);
            Gui.MainElement.Add(ReplaySpeedLable);
            
            SB = new ScrollBar();
            SB.Rectangle.Position = new Vector2(19f/20f, 0f);
            SB.Rectangle.Size = new Vector2(1f/20f, 1f);
            // Each value change runs ReplaySpeedChange, which maps the bar value to
            // Engine.ReplaySpeed and updates the label.
            SB.ValueChangeEvent += ReplaySpeedChange;
            SB.Mover.Moveble = false;
            SB.Resizer.Resizeble = false;
            Gui.MainElement.Add(SB);

            Game.MenuState = 10;
        }

        /// <summary>
        /// One large button covering the middle 0.8 by 0.8 that opens the graphics options.
        /// MenuState is left unchanged here, but CreateOptionsGraphycsMenu sets it to 5, so Save
        /// &amp; Exit there saves the options and goes to the main menu.
        /// </summary>
        public void CreateFirstLoadMenu()
        {
            Gui.Reset();

            Button B;

            B = new Button();
            B.Rectangle.Position = new Vector2(0.1f, 0.1f);
            B.Rectangle.Size = new Vector2(0.8f, 0.8f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "First load: Please click here and choose Settings";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsGraphycsMenu(); };
            Gui.MainElement.Add(B);
        }

//Event
        void ReplaySpeedChange(GUI.ScrollBar _SB, float _Value)
        {
            // Maps a bar value v to a speed s = 2(1 - v). Above 1, s becomes (s - 1) * 10 + 1, and
            // it is floored at 0.1. So v 0.5 gives 1, v 0.25 gives 1.5 then 6, v 0 gives 11, v 0.9
            // gives 0.2, and v 1 gives 0 then 0.1.
            _Value = 1f - _Value;
            _Value *= 2f;

            if (_Value > 1f)
                _Value = (_Value - 1f) * 10f + 1f;

            if (_Value < 0.1f)
                _Value = 0.1f;

            // Sets the replay playback speed. Back from state 10 puts it back to 1.
            Engine.ReplaySpeed = _Value;

            // Shown as the raw float followed by x, for example "6x".
            ReplaySpeedLable.Text = _Value + "x";
        }

        /// <summary>
        /// Graphics options, state 5. A tab row links the three options screens and Save &amp;
        /// Exit, a line runs under it, and a centre divider splits the Simple column of three
        /// preset buttons from the Advance column of check boxes bound to Engine.Options.
        /// </summary>
        public void CreateOptionsGraphycsMenu()
        {
            Gui.Reset();

            Lable L;
            Button B;

            L = new Lable();
            L.Text = "Graphics";
            L.Rectangle.Position = new Vector2(0.1f,0.01f);
            Gui.MainElement.Add(L);
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0.375f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Grpahycs";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsGraphycsMenu(); };
            Gui.MainElement.Add(B);
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0.525f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Interface";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsUIMenu(); };
            Gui.MainElement.Add(B);
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0.675f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Controls";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsControlsMenu(); };
            Gui.MainElement.Add(B);
            
            B = new Button();
            B.Rectangle.Position = new Vector2(0.85f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Save & Exit";
            // Save & Exit calls Back, which for state 5 saves Engine.Options and opens the main
            // menu. All three options screens share this button.
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            Image I;
            I = new Image();
            I.Texture = Game.Pixel;
            I.Rectangle.Position = new Vector2(0f, 0.15f);
            I.Rectangle.Size = new Vector2(1f, 0.01f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);


            I = new Image();
            I.Texture = Game.Pixel;
            I.Rectangle.Position = new Vector2(0f, 0.16f);
            I.Rectangle.Size = new Vector2(0.005f, 0.84f);
            // Vertical divider 0.005 wide, centred, from 0.16 to the bottom, between the Simple
            // and Advance halves.
            I.Rectangle.X.Type = GUIValueTypes.Center;
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            GUIElement Simple = new GUIElement();
            Simple.Rectangle.Position = new Vector2(0f, 0.16f);
            Simple.Rectangle.Size = new Vector2(0.5f, 0.84f);
            Gui.MainElement.Add(Simple);

            L = new Lable();
            L.Text = "Simple";
            L.Rectangle.Position = new Vector2(0f, 0.025f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            Simple.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.35f +0.025f);
            B.Rectangle.Size = new Vector2(0.375f, 0.1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Height";
            // SetHeight, SetMedium and SetLow each write a whole set of options and then rebuild
            // this screen so the check boxes show the new values.
            B.ClickLeftEvent += SetHeight;
            Simple.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.5f);
            B.Rectangle.Size = new Vector2(0.375f, 0.1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Medium";
            B.ClickLeftEvent += SetMedium;
            Simple.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0f, 0.625f);
            B.Rectangle.Size = new Vector2(0.375f, 0.1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Low";
            B.ClickLeftEvent += SetLow;
            Simple.Add(B);

            GUIElement Advance = new GUIElement();
            Advance.Rectangle.Position = new Vector2(0.5f, 0.16f);
            Advance.Rectangle.Size = new Vector2(0.5f, 0.84f);
            Gui.MainElement.Add(Advance);

            L = new Lable();
            L.Text = "Advance";
            L.Rectangle.Position = new Vector2(0f, 0.025f);
            L.Rectangle.X.Type = GUIValueTypes.Center;
            Advance.Add(L);

            L = new Lable();
            L.Text = "  Track quality";
            L.Rectangle.Position = new Vector2(0.1f, 0.1f);
            Advance.Add(L);

            CheckBox CB;
            CB = new CheckBox();
            CB.Text = "Heiht          ";
            CB.Rectangle.Position = new Vector2(0.2f, 0.2f);
            // Width and height use pixel units on these check boxes, while their positions keep
            // the default units.
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            // The three track quality boxes act as one choice: levels 1, 2 and 4 each tick one
            // box, and a level with any other value leaves all three unticked.
            CB.Checked = Engine.Options.TrackQualityLavel == 1;
            CB.CheckedChangeEvent += CBTQH;
            CB.Mover.Moveble = false;
            Advance.Add(CB);
            
            CB = new CheckBox();
            CB.Text = "Medium         ";
            CB.Rectangle.Position = new Vector2(0.2f, 0.3f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.TrackQualityLavel == 2;
            CB.CheckedChangeEvent += CBTQM;
            CB.Mover.Moveble = false;
            Advance.Add(CB);

            CB = new CheckBox();
            CB.Text = "Low            ";
            CB.Rectangle.Position = new Vector2(0.2f, 0.4f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.TrackQualityLavel == 4;
            CB.CheckedChangeEvent += CBTQL;
            CB.Mover.Moveble = false;
            Advance.Add(CB);
            
            CB = new CheckBox();
            CB.Text = "Reflections    ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.5f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            // Reflections, map texturing, wheel traces, trees (MapObjects) and smoke (Particals)
            // each map to one option, and their handlers write it without rebuilding the screen.
            CB.Checked = Engine.Options.Reflections;
            CB.CheckedChangeEvent += CBR;
            CB.Mover.Moveble = false;
            Advance.Add(CB);

            
            CB = new CheckBox();
            CB.Text = "Map texturing  ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.6f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.MapTexturing;
            CB.CheckedChangeEvent += CBMT;
            CB.Mover.Moveble = false;
            Advance.Add(CB);

            CB = new CheckBox();
            CB.Text = "Wheels trace   ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.7f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.DrawWheelsTrace;
            CB.CheckedChangeEvent += CBWT;
            CB.Mover.Moveble = false;
            Advance.Add(CB);

            CB = new CheckBox();
            CB.Text = "Draw trees     ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.8f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.MapObjects;
            CB.CheckedChangeEvent += CBDT;
            CB.Mover.Moveble = false;
            Advance.Add(CB);

            CB = new CheckBox();
            CB.Text = "Draw smoke     ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.9f);
            CB.Rectangle.Width.Units = GUIValueUnits.Pixel;
            CB.Rectangle.Height.Units = GUIValueUnits.Pixel;
            CB.Checked = Engine.Options.Particals;
            CB.CheckedChangeEvent += CBDS;
            CB.Mover.Moveble = false;
            Advance.Add(CB);


            // Every options screen uses state 5, so Back saves from any of them.
            Game.MenuState = 5;
        }

        void CBR(CheckBox _CB, bool _C)
        {
            // Writes the option at once. Nothing is saved until Back runs in state 5.
            Engine.Options.Reflections = _C;
        }
        
        void CBMT(CheckBox _CB, bool _C)
        {
            Engine.Options.MapTexturing = _C;
        }

        /// <summary>
        /// Sets level 1 only when the box is ticked, then rebuilds the screen. Unticking leaves the
        /// level alone, so the rebuild ticks the box again while 1 is current. Ticking it replaces
        /// whichever quality box was ticked before.
        /// </summary>
        void CBTQH(CheckBox _CB, bool _C)
        {
            if(_C)
                Engine.Options.TrackQualityLavel = 1;
            CreateOptionsGraphycsMenu();
        }
        
        void CBTQM(CheckBox _CB, bool _C)
        {
            // Same pattern as CBTQH for level 2.
            if (_C)
                Engine.Options.TrackQualityLavel = 2;
            CreateOptionsGraphycsMenu();
        }

        void CBTQL(CheckBox _CB, bool _C)
        {
            // Same pattern as CBTQH for level 4.
            if (_C)
                Engine.Options.TrackQualityLavel = 4;
            CreateOptionsGraphycsMenu();
        }

        void CBWT(CheckBox _CB, bool _C)
        {
            // Bound to the Wheels trace box.
            Engine.Options.DrawWheelsTrace = _C;
        }

        void CBDT(CheckBox _CB, bool _C)
        {
            // Bound to the Draw trees box.
            Engine.Options.MapObjects = _C;
        }

        void CBDS(CheckBox _CB, bool _C)
        {
            // Bound to the Draw smoke box.
            Engine.Options.Particals = _C;
        }

        void SetLow(GUIElement _Element)
        {
            // Lowest preset: track quality 4 with trees, smoke, wheel traces, map texturing and
            // reflections all off.
            Engine.Options.TrackQualityLavel = 4;
            Engine.Options.MapObjects = false;
            Engine.Options.Particals = false;
            Engine.Options.DrawWheelsTrace = false;
            Engine.Options.MapTexturing = false;
            Engine.Options.Reflections = false;
            CreateOptionsGraphycsMenu();
        }

        void SetMedium(GUIElement _Element)
        {
            // Middle preset: track quality 2 with trees and map texturing on, and smoke, wheel
            // traces and reflections off.
            Engine.Options.TrackQualityLavel = 2;
            Engine.Options.MapObjects = true;
            Engine.Options.Particals = false;
            Engine.Options.DrawWheelsTrace = false;
            Engine.Options.MapTexturing = true;
            Engine.Options.Reflections = false;
            CreateOptionsGraphycsMenu();
        }

        void SetHeight(GUIElement _Element)
        {
            // Highest preset: track quality 1 with all five graphics options on.
            Engine.Options.TrackQualityLavel = 1;
            Engine.Options.MapObjects = true;
            Engine.Options.Particals = true;
            Engine.Options.DrawWheelsTrace = true;
            Engine.Options.MapTexturing = true;
            Engine.Options.Reflections = true;
            CreateOptionsGraphycsMenu();
        }

        /// <summary>
        /// Interface options, also state 5. It has the same tab row and four check boxes that write
        /// minimap, car info, car controls and menu button drawing into Engine.Options.
        /// </summary>
        public void CreateOptionsUIMenu()
        {
            Gui.Reset();

            Lable L;
            Button B;

            L = new Lable();
            L.Text = "Interface";
            L.Rectangle.Position = new Vector2(0.1f, 0.01f);
            Gui.MainElement.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.375f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Grpahycs";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsGraphycsMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.525f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Interface";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsUIMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.675f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Controls";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsControlsMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.85f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Save & Exit";
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            Image I;
            I = new Image();
            I.Texture = Game.Pixel;
            I.Rectangle.Position = new Vector2(0f, 0.15f);
            I.Rectangle.Size = new Vector2(1f, 0.01f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);

            GUIElement UI = new GUIElement();
            UI.Rectangle.Position = new Vector2(0f, 0.16f);
            UI.Rectangle.Size = new Vector2(1f, 0.84f);
            Gui.MainElement.Add(UI);

            CheckBox CB;
            CB = new CheckBox();
            CB.Text = "Draw minimap      ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.1f);
            // Unlike the graphics boxes, these keep the default size units.
            CB.Checked = Engine.Options.DrawMiniMap;
            CB.CheckedChangeEvent += CBDMM;
            CB.Mover.Moveble = false;
            UI.Add(CB);
            
            CB = new CheckBox();
            CB.Text = "Draw car info     ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.2f);
            CB.Checked = Engine.Options.DrawCarInfo;
            CB.CheckedChangeEvent += CBDCI;
            CB.Mover.Moveble = false;
            UI.Add(CB);

            
            CB = new CheckBox();
            CB.Text = "Draw car controls ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.3f);
            CB.Checked = Engine.Options.DrawCarControls;
            CB.CheckedChangeEvent += CBDCC;
            CB.Mover.Moveble = false;
            UI.Add(CB);

            
            CB = new CheckBox();
            CB.Text = "Draw menu buttons ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.4f);
            // CreateRaceMenu reads DrawMenuButtons when it builds the in-race Back and Restart
            // buttons.
            CB.Checked = Engine.Options.DrawMenuButtons;
            CB.CheckedChangeEvent += CBDMB;
            CB.Mover.Moveble = false;
            UI.Add(CB);

            Game.MenuState = 5;
        }

        void CBDMM(CheckBox _CB, bool _C)
        {
            // Writes the minimap option. CreateSelectChallengeMenu sets the engine's own
            // DrawMiniMap flag separately.
            Engine.Options.DrawMiniMap = _C;
        }

        void CBDCI(CheckBox _CB, bool _C)
        {
            // Writes the car info option.
            Engine.Options.DrawCarInfo = _C;
        }

        void CBDCC(CheckBox _CB, bool _C)
        {
            // Writes the car controls option.
            Engine.Options.DrawCarControls = _C;
        }

        void CBDMB(CheckBox _CB, bool _C)
        {
            // Takes effect the next time CreateRaceMenu builds the overlay, which reads the option
            // then.
            Engine.Options.DrawMenuButtons = _C;
        }

        /// <summary>
        /// Controls options, state 5. It has an accelerometer toggle, four radio buttons choosing
        /// Engine.Options.ContolMetod 0 to 3, and a vertical scroll bar setting the steering wheel
        /// order from 0 to 5 with a label showing it.
        /// </summary>
        public void CreateOptionsControlsMenu()
        {
            Gui.Reset();

            Lable L;
            Button B;

            L = new Lable();
            L.Text = "Controls";
            L.Rectangle.Position = new Vector2(0.1f, 0.01f);
            Gui.MainElement.Add(L);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.375f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Grpahycs";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsGraphycsMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.525f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Interface";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsUIMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.675f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Controls";
            B.ClickLeftEvent += delegate(GUIElement _e) { CreateOptionsControlsMenu(); };
            Gui.MainElement.Add(B);

            B = new Button();
            B.Rectangle.Position = new Vector2(0.85f, 0.025f);
            B.Rectangle.Size = new Vector2(0.125f, 0.1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Save & Exit";
            B.ClickLeftEvent += Back;
            Gui.MainElement.Add(B);

            Image I;
            I = new Image();
            I.Texture = Game.Pixel;
            I.Rectangle.Position = new Vector2(0f, 0.15f);
            I.Rectangle.Size = new Vector2(1f, 0.01f);
            I.Mover.Moveble = false;
            I.Resizer.Resizeble = false;
            Gui.MainElement.Add(I);


            GUIElement UI = new GUIElement();
            UI.Rectangle.Position = new Vector2(0f, 0.16f);
            UI.Rectangle.Size = new Vector2(1f, 0.84f);
            Gui.MainElement.Add(UI);


            CheckBox CB;
            CB = new CheckBox();
            CB.Text = "Accelerometer     ";
            CB.Rectangle.Position = new Vector2(0.1f, 0.1f);
            CB.Checked = Engine.Options.Accelerometer;
            CB.CheckedChangeEvent += CBA;
            CB.Mover.Moveble = false;
            UI.Add(CB);

            L = new Lable();
            L.Text = "Control type";
            L.Rectangle.Position = new Vector2(0.1f,0.2f);
            UI.Add(L);

            
            RadioButton RCMB;
            
            RCMB = new RadioButton();
            RCMB.Rectangle.Position = new Vector2(0.11f,.3f);
            RCMB.Text = "Gas - left, wheel - right ";
            // Each radio handler ignores _v and writes its own method number on every event it
            // receives. The Checked line below ticks the button that matches the saved method.
            RCMB.CheckedChangeEvent += delegate(RadioButton _rb, bool _v) { Engine.Options.ContolMetod = 0; };
            if (Engine.Options.ContolMetod == 0)
                RCMB.Checked = true;
            UI.Add(RCMB);

            RCMB = new RadioButton();
            RCMB.Rectangle.Position = new Vector2(0.11f, .4f);
            RCMB.Text = "Gas - right, wheel - left ";
            RCMB.CheckedChangeEvent += delegate(RadioButton _rb, bool _v) { Engine.Options.ContolMetod = 1; };
            if (Engine.Options.ContolMetod == 1)
                RCMB.Checked = true;
            UI.Add(RCMB);

            RCMB = new RadioButton();
            RCMB.Rectangle.Position = new Vector2(0.11f, .5f);
            RCMB.Text = "Gas, wheel - right        ";
            RCMB.CheckedChangeEvent += delegate(RadioButton _rb, bool _v) { Engine.Options.ContolMetod = 2; };
            if (Engine.Options.ContolMetod == 2)
                RCMB.Checked = true;
            UI.Add(RCMB);

            RCMB = new RadioButton();
            RCMB.Rectangle.Position = new Vector2(0.11f, .6f);
            RCMB.Text = "Gas, wheel - left         ";
            RCMB.CheckedChangeEvent += delegate(RadioButton _rb, bool _v) { Engine.Options.ContolMetod = 3; };
            if (Engine.Options.ContolMetod == 3)
                RCMB.Checked = true;
            UI.Add(RCMB);

            L = new Lable();
            // This first text is replaced by the SteeringWheelOrderChange call below.
            L.Text = "Steering wheel order = 2";
            L.Rectangle.Position = new Vector2(0.6f, 0.1f);
            UI.Add(L);
            // Stored in the field before the direct SteeringWheelOrderChange call below, which
            // writes to it. Until then the field is null on the first visit.
            SteeringWheelOrder = L;

            ScrollBar SB;
            SB = new ScrollBar();
            SB.Rectangle.Position = new Vector2(0.75f, 0.2f);
            SB.Rectangle.Size = new Vector2(0.03f, 0.7f);
            // Inverse of SteeringWheelOrderChange: WheelOrder 2 gives Value 1 - 2/5 = 0.6, which
            // maps back to (1 - 0.6) * 5 = 2.
            SB.Value = 1f - Engine.Options.WheelOrder / 5f;
            SB.ValueChangeEvent += SteeringWheelOrderChange;
            SB.Mover.Moveble = false;
            SB.Resizer.Resizeble = false;
            // Called directly so the label shows the saved order when the screen opens.
            SteeringWheelOrderChange(SB, SB.Value);
            UI.Add(SB);


            Game.MenuState = 5;
        }

        void CBA(CheckBox _CB, bool _C)
        {
            // Writes the accelerometer option; Back in state 5 saves it.
            Engine.Options.Accelerometer = _C;
        }

        void SteeringWheelOrderChange(GUI.ScrollBar _SB, float _Value)
        {
            // Order = (1 - value) * 5, so value 0 gives 5, 0.6 gives 2 and 1 gives 0.
            _Value = 1f - _Value;
            _Value *= 5f;

            Engine.Options.WheelOrder = _Value;
            SteeringWheelOrder.Text = "Steering wheel order = " + _Value;
        }

        /// <summary>
        /// Lets code without a clicked element run the same navigation. Back(GUIElement) never
        /// reads its argument.
        /// </summary>
        public void Back()
        {
            Back(null);
        }

        /// <summary>
        /// Picks the previous screen from Game.MenuState. States 12, 6 and 1 go to the main menu,
        /// 11 to the challenge result screen, 7 to the challenge grid and 2 to track selection, 10
        /// and 3 depend on RaceMod, and 5 saves the options first. States 0, 8 and 9 have no case,
        /// so nothing happens there.
        /// </summary>
        public void Back(GUIElement _Element)
        {
            switch (Game.MenuState)
            {
                case 12:
                    CreateMainMenu();
                    break;
                case 11:
                    CreateRaceEndChallengeMenu();
                    break;
                case 10:
                    {
                        // Puts the replay speed back to 1 before leaving, whatever the scroll bar
                        // had set.
                        Engine.ReplaySpeed = 1f;

                        // RaceMod 1 is challenge mode, and any other mode returns to the single
                        // race result screen.
                        if (Game.RaceMod == 1)
                        {
                            CreateRaceEndChallengeMenu();
                        }
                        else
                        {
                            CreateRaceEndTimeTrialMenu();
                        }

                    } break;
                case 7:
                    CreateChallengeMenu();
                    break;
                case 6:
                    CreateMainMenu();
                    break;
                case 5:
                    {
                        // This is the only Save call in this class, reached by Save & Exit on the
                        // three options screens and by any other Back while the state is 5.
                        Engine.Options.Save();
                        CreateMainMenu();
                    } break;
                case 3:
                    {
                        if (Game.RaceMod == 1)
                        {
                            CreateSelectChallengeMenu();
                        }
                        else
                        {
                            // Outside challenge mode, the screen after a race is left to
                            // Game.CarSelectChangeCar.
                            Game.CarSelectChangeCar();
                        }
                    } break;
                case 2:
                    CreateSelectMapMenu();
                    break;
                case 1:
                    CreateMainMenu();
                    break;
            }
        }

        public void EnterChallengeMod(GUIElement _Element)
        {
            // Challenge mode is RaceMod 1; StartRace and Back branch on this value.
            Game.RaceMod = 1;
            CreateChallengeMenu();
        }

        public void EnterSingleRaceMod(GUIElement _Element)
        {
            // Single race mode is RaceMod 2.
            Game.RaceMod = 2;
            CreateSelectMapMenu();
        }

        /// <summary>
        /// Starts a race from the current selection. Game.RaceStart runs first. A RaceManager for
        /// Game.Car is then built with laps and direction from the challenge (RaceMod 1) or with
        /// the track's laps, always forward (RaceMod 2), and its RaceEnd event goes to
        /// Game.RaceEnd. Other RaceMod values create no RaceManager. The method ends by showing the
        /// in-race overlay.
        /// </summary>
        public void StartRace(GUIElement _Element)
        {           
            Game.RaceStart();
          
            if (Game.RaceMod == 1)
            {
                // Uses Game.SelectChallenge, set in SelectChallenge, for the lap count and the
                // Forward flag.
                Engine.RaceManager = new RaceManager(Game.Car, Game.Challenges.LChallenges[Game.SelectChallenge].Laps, Game.Challenges.LChallenges[Game.SelectChallenge].Forward, Engine);
                Engine.RaceManager.RaceEnd += Game.RaceEnd;
            }

            if (Game.RaceMod == 2)
            {
                // Single races read the lap count from the selected track's state and always run
                // forward.
                Engine.RaceManager = new RaceManager(Game.Car, Engine.Tracks.TracksState[Game.SelectTrack].Laps, true, Engine);
                Engine.RaceManager.RaceEnd += Game.RaceEnd;
            }

            // The overlay records state 3, so Back during the race returns to the mode's selection
            // step.
            CreateRaceMenu();
        }

        /// <summary>
        /// Keeps the current car's physics and the saved option in step by writing both on every
        /// change.
        /// </summary>
        void TractionControlChange(GUI.CheckBox _cb, bool _chaked)
        {
            Game.Car.Physics.TractionControl = _chaked;
            Engine.Options.TractionControl = _chaked;
        }
    }
}
