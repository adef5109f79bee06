using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Car_Engine;
using GUI;

namespace XNA_Car_Game
{
    /// <summary>
    /// The game: it joins the engine, the GUI and the menus, and keeps the player's progress.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager Graphics;
        public SpriteBatch SpriteBatch;
        public Texture2D Pixel;
        public EngineMain Engine;
        public GUI.GUI Gui;
        internal MenuOptions Menu;

        public GameState GameState = new GameState();
        public Challenges Challenges = new Challenges();

        /// <summary>
        /// Screen code, see MenuOptions.Back. RaceMod 1 is a challenge, 2 a single race.
        /// </summary>
        public int MenuState, RaceMod;
        public int SelectChallenge, SelectTrack, SelectCar;
        public Car Car;
        public float RaceTime, ChallengeTargetTime;
        public bool ChallengeComplite, NewMapOpen;
        public int RacePlace, Prize;
        public Button ButtonSelect, ButtonBuyCar;

        bool BackDown;

        public Game1()
        {
            Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Pixel = new Texture2D(GraphicsDevice, 1, 1);
            Pixel.SetData(new Color[] { Color.White });
            Engine = new EngineMain(GraphicsDevice, Content, SpriteBatch, Pixel);
            Gui = new GUI.GUI(GraphicsDevice, SpriteBatch, Content.Load<SpriteFont>("Font"), Pixel);
            Menu = new MenuOptions(this, Engine, Gui);
            GameState.Load();
            // With no options file this is the first start.
            if (Engine.Options.Load())
                Menu.CreateMainMenu();
            else
                Menu.CreateFirstLoadMenu();
        }

        protected override void Update(GameTime _GameTime)
        {
            // The phone's back button, and Escape on a desktop, act once per press.
            bool Back = GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape);
            if (Back && !BackDown)
                Menu.Back();
            BackDown = Back;

            Gui.Update();
            Engine.Update((float)_GameTime.ElapsedGameTime.TotalSeconds);
            base.Update(_GameTime);
        }

        protected override void Draw(GameTime _GameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Engine.Draw();
            Gui.Draw();
            base.Draw(_GameTime);
        }

        public void Options(GUIElement _Element)
        {
            Menu.CreateOptionsGraphycsMenu();
        }

        public void Exit(GUIElement _Element)
        {
            Exit();
        }

        public void MapSelectPlus(GUIElement _Element)
        {
            SelectTrack = (SelectTrack + 1) % Engine.Tracks.TracksState.Count;
            Menu.CreateSelectMapMenu();
        }

        public void MapSelectMinus(GUIElement _Element)
        {
            SelectTrack = (SelectTrack + Engine.Tracks.TracksState.Count - 1) % Engine.Tracks.TracksState.Count;
            Menu.CreateSelectMapMenu();
        }

        /// <summary>
        /// Shows the chosen track with a car on its start; only an open track can be selected.
        /// </summary>
        public void MapSelectChangeTrack()
        {
            Engine.LoadTrack(SelectTrack);
            ShowCar();
            ButtonSelect.Visible = GameState.MapOpen.Contains((byte)SelectTrack);
        }

        public void MapSelect(GUIElement _Element)
        {
            CarSelectChangeCar();
        }

        public void MapBack(GUIElement _Element)
        {
            Menu.CreateMainMenu();
        }

        public void CarSelectPlus(GUIElement _Element)
        {
            SelectCar = (SelectCar + 1) % Engine.Cars.Prizes.Count;
            CarSelectChangeCar();
        }

        public void CarSelectMinus(GUIElement _Element)
        {
            SelectCar = (SelectCar + Engine.Cars.Prizes.Count - 1) % Engine.Cars.Prizes.Count;
            CarSelectChangeCar();
        }

        /// <summary>
        /// Shows the chosen car on the chosen track; an open car can race, a closed one be bought.
        /// </summary>
        public void CarSelectChangeCar()
        {
            ShowCar();
            Menu.CreateSelectCarMenu();
            bool Open = GameState.CarOpen.Contains((byte)SelectCar);
            ButtonSelect.Visible = Open;
            ButtonBuyCar.Visible = !Open;
        }

        public void CarBuy(GUIElement _Element)
        {
            int Price = Engine.Cars.Prizes[SelectCar];
            if (GameState.Money < Price)
                return;
            GameState.Money -= Price;
            GameState.CarOpen.Add((byte)SelectCar);
            GameState.Save();
            CarSelectChangeCar();
        }

        public void CarBack(GUIElement _Element)
        {
            Menu.CreateSelectMapMenu();
        }

        /// <summary>
        /// Loads the selected car alone on the track's start, with the engine in its menu preview.
        /// </summary>
        void ShowCar()
        {
            Engine.RaceCars = new List<Car>();
            Car = Engine.LoadCar(SelectCar);
            Engine.LookAtCar = Car;
            Engine.Track.SetCarToStart(Car.Physics, true);
            Engine.UpdatePhysics = false;
            Engine.UpdateRaceManager = false;
            Engine.UpdateFromReplay = false;
            Engine.DrawTrack = true;
            Engine.UpdateCamera = true;
            Engine.DrawCarControls = false;
            Engine.DrawCarSpeedTime = false;
            Engine.ProjCarSelectMod = true;
            Engine.CameraTrackLook = true;
            Engine.DrawMiniMap = false;
        }

        /// <summary>
        /// Readies the car and the engine before MenuOptions.StartRace makes the RaceManager.
        /// </summary>
        public void RaceStart()
        {
            Engine.LookAtCar = Car;
            Engine.ReplaySpeed = 1;
            Engine.DrawTrack = true;
            Car.Physics.TractionControl = Engine.Options.TractionControl;
        }

        /// <summary>
        /// Called by RaceManager after the last lap: scores the race, saves and shows the result.
        /// </summary>
        public void RaceEnd()
        {
            RaceTime = Car.State.RaceTime;
            // From here the replay moves the car.
            Engine.UpdatePhysics = false;
            if (RaceMod == 1)
            {
                Challenge C = Challenges.LChallenges[SelectChallenge];
                ChallengeTargetTime = C.TargetTime;
                ChallengeComplite = RaceTime <= C.TargetTime;
                NewMapOpen = false;
                if (ChallengeComplite && SelectChallenge == GameState.ChallengeOpen)
                {
                    GameState.ChallengeOpen++;
                    if (!GameState.MapOpen.Contains((byte)C.Map))
                    {
                        GameState.MapOpen.Add((byte)C.Map);
                        NewMapOpen = true;
                    }
                }
                GameState.Save();
                if (ChallengeComplite && SelectChallenge == Challenges.LChallenges.Count - 1)
                    Menu.CreateAllChallengeCompliteMenu();
                else
                    Menu.CreateRaceEndChallengeMenu();
            }
            else
            {
                TrackState S = Engine.Tracks.TracksState[SelectTrack];
                // 1 gold, 2 silver, 3 bronze, 4 none.
                RacePlace = RaceTime <= S.GoldTime ? 1 : RaceTime <= S.SilverTime ? 2 : RaceTime <= S.BronzeTime ? 3 : 4;
                int Money = GameState.Money;
                GameState.NewLapTime(new GameState.MapTime((byte)SelectTrack, RaceTime, (byte)RacePlace), S);
                Prize = GameState.Money - Money;
                GameState.Save();
                Menu.CreateRaceEndTimeTrialMenu();
            }
        }
    }
}
