using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

// Each GraphicsDevice is bound to the thread that made it, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A bare game that gives a test a GraphicsDevice and the shipped Content.
    /// </summary>
    public class TestGame : Game
    {
        public GraphicsDeviceManager Graphics;

        public TestGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsFixedTimeStep = false;
            RunOneFrame();
        }
    }

    public static class TestHome
    {
        /// <summary>
        /// Points HOME at a new empty folder; returns the folder the game saves in.
        /// </summary>
        public static string Use()
        {
            string d = Path.Combine(Path.GetTempPath(), "rally-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            Environment.SetEnvironmentVariable("HOME", d);
            // The saves' folder, which Android makes for the app.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }
    }
}
