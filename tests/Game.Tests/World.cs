using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Utils;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One engine world per test, driven the way the host drives the game: a fresh save folder, a fresh
    /// process-like static state, the boot scene, frames at 60 per second and taps on handlers.
    /// </summary>
    public abstract class World
    {
        protected readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "looper-test-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            Environment.SetEnvironmentVariable("LOOPER_DATA_PATH", m_dataPath);
            Restart();
        }

        /// <summary>Closes the game and starts it again on the same save folder.</summary>
        protected void Restart()
        {
            PlayerLoop.Reset();
            ResetStatics();
            SaveDataManager.ResetCache();
            ScenePlaceholders.LoadBootScene();
            Wait(1f);
        }

        // Statics live as long as the process: a restarted game gets them as a new process would.
        static void ResetStatics()
        {
            foreach (Type type in typeof(LevelManager).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters || (type.Namespace != null && type.Namespace.StartsWith("UnityEngine")))
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                }
                // Reflection's Invoke does not run a type initializer again; a call from emitted code does.
                if (type.TypeInitializer != null)
                {
                    System.Reflection.Emit.DynamicMethod init = new System.Reflection.Emit.DynamicMethod("init", null, Type.EmptyTypes, type.Module, true);
                    System.Reflection.Emit.ILGenerator il = init.GetILGenerator();
                    il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
                    il.Emit(System.Reflection.Emit.OpCodes.Ret);
                    init.Invoke(null, null);
                }
            }
        }

        protected void Wait(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
            {
                PlayerLoop.Frame(1f / 60f);
            }
        }

        /// <summary>A tap on a button: the handler runs and the frame after sees the tap.</summary>
        protected void Press(Action handler)
        {
            Input.SimulateTap();
            handler();
            PlayerLoop.Frame(1f / 60f);
        }

        protected static LevelManager Levels => MonoSingleton<LevelManager>.Instance;

        /// <summary>What the game and the stand-ins print while the action runs.</summary>
        protected static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault();
        }

        protected static UI.Screen CurrentScreen()
        {
            return MonoSingleton<UI.ScreenManager>.Instance.GetCurrentScreen();
        }
    }
}
