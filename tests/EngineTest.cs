using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts in a fresh world with no Steam client running.
    /// </summary>
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            // xUnit builds a new instance per test, so every test starts from a reset world.
            EngineHost.Reset();
            // Null reads as no Steam client running.
            SteamAPI.RunningClientLanguage = null;
        }

        protected static T Lay<T>(Func<T> layout)
        {
            T result = default;
            EngineHost.Spawn(() => result = layout());
            return result;
        }

        protected static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.RunFrame(deltaTime);
            }
        }

        /// <summary>
        /// Fails the test if the condition is still false after maxFrames frames.
        /// </summary>
        protected static void Until(Func<bool> condition, int maxFrames = 2000) => Assert.True(EngineHost.RunUntil(condition, maxFrames));

        protected static T Child<T>(Component parent, string name) => parent.GetComponentsInChildren<Transform>(true).First(t => t.name == name).GetComponent<T>();

        /// <summary>
        /// Compares to 3 decimal places.
        /// </summary>
        protected static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

        protected static void Near(Color expected, Color actual)
        {
            Near(expected.r, actual.r);
            Near(expected.g, actual.g);
            Near(expected.b, actual.b);
            Near(expected.a, actual.a);
        }
    }
}
