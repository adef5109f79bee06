/*
 * Drives the whole game through Game1 as a player would. Tests start it, find menu elements by
 * their text, click their centres, step frames, and then check Game1's menu state, the engine's
 * options and what GameState and Options saved. Start runs one frame before anything is looked up,
 * and ClickAt runs another after each click so that the menu the click leads to gets built. Race
 * steps the engine directly at 1/60 s, using an Autopilot or a fixed wheel angle, until the menu
 * state leaves 3. Saved data is checked by loading fresh Options or GameState objects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Car_Engine;
using GUI;
using Microsoft.Xna.Framework;
using XNA_Car_Game;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's jobs through the real Game1 and MenuOptions, clicked as a player clicks.
    /// </summary>
    public class GameTests
    {
        static Game1 Start()
        {
            Game1 G = new Game1();
            // One frame is run so the first menu exists before a test looks for elements.
            G.RunOneFrame();
            return G;
        }

        static GUIElement Find(GUIElement _E, string _Text)
        {
            // Only Button, Lable and CheckBox texts are compared, and only exactly, so trailing
            // spaces must be given. The search is depth first and returns the first match, or null
            // when nothing matches.
            if (((_E as Button)?.Text ?? (_E as Lable)?.Text ?? (_E as CheckBox)?.Text) == _Text)
                return _E;
            return _E.Elements.Select(e => Find(e, _Text)).FirstOrDefault(e => e != null);
        }

        static void ClickAt(Game1 _G, Vector2 _P)
        {
            _G.Gui.Update(_P, true);
            _G.Gui.Update(_P, false);
            // The frame after the release lets the game act on the click, for example by switching
            // menus.
            _G.RunOneFrame();
        }

        static void Click(Game1 _G, string _Text)
        {
            // A text that no element has makes Find return null, and this line then throws.
            ClickAt(_G, Find(_G.Gui.MainElement, _Text).GetScreenRectangle().Center.ToVector2());
        }

        /// <summary>
        /// Drives until the race ends: a steady input, or toward the gates' centres when _Steer is null.
        /// </summary>
        static void Race(Game1 _G, float _Gas, float? _Steer)
        {
            EngineMain E = _G.Engine;
            Autopilot A = new Autopilot();
            // The route aims at the midpoint of every gate, then at the first two again, so points
            // remain after the finish gate is crossed. Every point has radius 8, the given gas and
            // no brake.
            foreach (Checkpoint C in E.Track.Checkpoints.Concat(E.Track.Checkpoints.Take(2)))
                A.Points.Add(new AutopilotMovePoint((C.A + C.B) / 2, 8, _Gas, 0));
            // 60 × 200 steps of 1/60 s cap a race at 200 simulated seconds. The loop stops sooner
            // once MenuState leaves 3.
            for (int i = 0; i < 60 * 200 && _G.MenuState == 3; i++)
            {
                A.Update(_G.Car);
                // The autopilot's gas is overwritten, so every race runs at the given throttle.
                _G.Car.Physics.Gas = _Gas;
                // As a held touch: CarControls keeps the last wheel angle
                E.CarControls.LastWheelAngle = _Steer ?? _G.Car.Physics.WheelsAngle;
                E.Update(1 / 60f);
            }
        }

        [Fact]
        public void ProgramStartsTheGameAndKeepsItRunning()
        {
            TestHome.Use();
            string Dll = Path.Combine(AppContext.BaseDirectory, "Rally_Champions_Lite.dll");
            // Runs the built game in its own process, with stderr redirected so that a crash's
            // message can be shown.
            Process P = Process.Start(new ProcessStartInfo("dotnet", Dll) { RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory });
            bool Exited = P.WaitForExit(6000);
            if (!Exited)
                P.Kill();
            // The test passes only if the process was still running after 6 s. A running process
            // is killed, and one that exited supplies its error output as the failure message.
            Assert.False(Exited, P.StandardError.ReadToEnd());
        }

        [Fact]
        public void FirstStartAsksForSettingsAndSaveAndExitKeepsThemForTheNextStart()
        {
            TestHome.Use();
            using (Game1 G = Start())
            {
                // Without saved options the main menu shows only the first-load prompt, so
                // "Challenge" is absent.
                Assert.Null(Find(G.Gui.MainElement, "Challenge"));
                Click(G, "First load: Please click here and choose Settings");
                Click(G, "Low");
                Click(G, "Interface");
                // This click turns the minimap off, which the second start reads back as false.
                Click(G, "Draw minimap      ");
                // Save & Exit writes the options and brings up the full main menu.
                Click(G, "Save & Exit");
                Assert.NotNull(Find(G.Gui.MainElement, "Challenge"));
            }
            // A second Game1 in the same home loads that file, and finds quality level 4,
            // reflections off and the minimap off.
            using (Game1 G = Start())
            {
                Assert.NotNull(Find(G.Gui.MainElement, "Single race"));
                Assert.Equal(4, G.Engine.Options.TrackQualityLavel);
                Assert.False(G.Engine.Options.Reflections);
                Assert.False(G.Engine.Options.DrawMiniMap);
            }
        }

        [Fact]
        public void BuyFullVersionHandsTheStoreIntentToTheActivity()
        {
            TestHome.Use();
            // Default options are saved first, so the first-load prompt is skipped and the full
            // main menu appears.
            new Options().Save();
            using Game1 G = Start();
            // The Activity is set before the click, and its StartedIntents collects every intent
            // the game starts.
            Game.Activity = new Android.App.Activity();
            Click(G, "Buy full version");
            Android.Content.Intent I = Game.Activity.StartedIntents.Single();
            Assert.Equal(Android.Content.Intent.ActionView, I.Action);
            Assert.StartsWith("market://details?id=", I.Data.ToString());
        }

        [Fact]
        public void ChallengeFromTheListToItsResultOpensTheNextChallengeAndItsTrack()
        {
            TestHome.Use();
            new Options().Save();
            GameState S = new GameState();
            // With ChallengeOpen at 2, the list contains an entry labelled "Lock".
            S.ChallengeOpen = 2;
            S.Save();
            using Game1 G = Start();
            Click(G, "Challenge");
            // Clicking "Lock" must leave the challenge list, state 6, on screen.
            Click(G, "Lock");
            Assert.Equal(6, G.MenuState);
            // Challenge 2 opens its start screen, state 7, on track index 1.
            Click(G, "2");
            Assert.Equal(7, G.MenuState);
            Assert.Equal(1, G.SelectTrack);
            Click(G, "Start");
            Assert.Equal(3, G.MenuState);
            // At 0.6 gas the autopilot must finish within the challenge's time. The race time is
            // shown in the failure message if it does not.
            Race(G, 0.6f, null);

            Assert.Equal(8, G.MenuState);
            Assert.True(G.ChallengeComplite, "time " + G.RaceTime);
            Assert.True(G.NewMapOpen);
            Assert.NotNull(Find(G.Gui.MainElement, "New map open!"));
            // A fresh GameState reads the file: completing challenge 2 raised ChallengeOpen to 3
            // and opened map 1.
            GameState Saved = new GameState();
            Saved.Load();
            Assert.Equal(3, Saved.ChallengeOpen);
            Assert.Contains((byte)1, Saved.MapOpen);
        }

        [Fact]
        public void ChallengeFourShowsTheLiteScreen()
        {
            TestHome.Use();
            new Options().Save();
            GameState S = new GameState();
            // Challenge 4 is open in the saved state, so state 12 and the lite message come from
            // the challenge's number, not from a lock.
            S.ChallengeOpen = 5;
            S.Save();
            using Game1 G = Start();
            Click(G, "Challenge");
            Click(G, "4");
            Assert.Equal(12, G.MenuState);
            Assert.NotNull(Find(G.Gui.MainElement, "In lite version only 3 challenges available :("));
        }

        [Fact]
        public void ClosedTrackCannotBeChosenAndCarsAreBoughtOnlyWithTheMoney()
        {
            TestHome.Use();
            new Options().Save();
            using Game1 G = Start();
            Click(G, "Single race");
            Click(G, ">>>");
            Assert.Equal(1, G.SelectTrack);
            // Track 1 is closed, so its Select button is hidden. A click where the button sits
            // must leave the game on the track menu, state 1.
            GUIElement Select = Find(G.Gui.MainElement, "Select");
            Assert.False(Select.Visible);
            ClickAt(G, Select.GetScreenRectangle().Center.ToVector2());
            Assert.Equal(1, G.MenuState);

            Click(G, "<<<");
            // Track 0 is open, and its Select leads on to the car choice, state 2.
            Click(G, "Select");
            Assert.Equal(2, G.MenuState);
            Click(G, ">>>");
            Assert.Equal(1, G.SelectCar);
            Assert.False(Find(G.Gui.MainElement, "Select").Visible);
            // The 1000 that a new game starts with is not enough, so Buy changes neither the money
            // nor the open cars.
            Click(G, "Buy");
            Assert.Equal(1000, G.GameState.Money);
            Assert.DoesNotContain((byte)1, G.GameState.CarOpen);

            G.GameState.Money = 5000;
            Click(G, "Buy");
            // With enough money, the car's price from Prizes[1] is taken, the car opens, and the
            // purchase is already saved.
            Assert.Equal(5000 - G.Engine.Cars.Prizes[1], G.GameState.Money);
            Assert.True(Find(G.Gui.MainElement, "Select").Visible);
            GameState Saved = new GameState();
            Saved.Load();
            Assert.Contains((byte)1, Saved.CarOpen);
        }

        [Fact]
        public void SingleRaceScoresPlaceAndPrizeThenReplaysAtTheSliderSpeed()
        {
            TestHome.Use();
            new Options().Save();
            using Game1 G = Start();
            Click(G, "Single race");
            Click(G, "Select");
            Click(G, "Select");
            Assert.Equal(3, G.MenuState);
            // Races track 0 with a fixed 0.5 gas and a 0.1 wheel angle.
            Race(G, 0.5f, 0.1f);

            Assert.Equal(9, G.MenuState);
            TrackState T = G.Engine.Tracks.TracksState[0];
            Assert.InRange(G.RacePlace, 1, 3);
            // The prize must be the gold, silver or bronze prize, picked by place minus one.
            Assert.Equal(new[] { T.GoldPrize, T.SilverPrize, T.BronzePrize }[G.RacePlace - 1], G.Prize);
            GameState Saved = new GameState();
            Saved.Load();
            // The saved money is the starting 1000 plus the prize, and the race time becomes the
            // only stored time.
            Assert.Equal(1000 + G.Prize, Saved.Money);
            Assert.Equal(G.RaceTime, Saved.MapTimes.Single().Time);

            Click(G, "Replay");
            Assert.Equal(10, G.MenuState);
            // The replay menu adds its speed bar as the last element.
            ScrollBar B = (ScrollBar)G.Gui.MainElement.Elements.Last();
            Rectangle R = B.GetScreenRectangle();
            // A click 1 px below the bar's top gives a value near 0, the fast end. The menu test
            // shows that 0 gives a speed of 11.
            ClickAt(G, new Vector2(R.Center.X, R.Top + 1));
            Assert.True(G.Engine.ReplaySpeed > 10);
            // One engine update must advance the replay by 10 or 11 records. They are counted by
            // walking the linked list from the old node to the new one.
            var From = G.Car.State.ReplayState;
            G.Engine.Update(1 / 60f);
            int Played = 0;
            for (var n = From; n != G.Car.State.ReplayState; n = n.Next)
                Played++;
            Assert.InRange(Played, 10, 11);

            Click(G, "Back");
            // Back from the replay resets the speed to 1 and returns to the result screen, state
            // 9.
            Assert.Equal(1, G.Engine.ReplaySpeed);
            Assert.Equal(9, G.MenuState);
        }
    }
}
