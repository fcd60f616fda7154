using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EipDevice;
using Xunit;

// The module stand-in holds fixed ports, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EIPDIOUtility.Tests
{
    /// <summary>
    /// The module stand-in, started once in-process on 127.0.0.5; each test sets its settings.
    /// </summary>
    static class Module
    {
        public const string Address = "127.0.0.5";
        private static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private static Device device;

        public static Device Start(params string[] overrides)
        {
            settings.Clear();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eipdevice.conf");
            foreach (var pair in Device.ReadSettings(File.ReadAllLines(file).Concat(overrides)))
                settings[pair.Key] = pair.Value;
            settings["address"] = Address;
            if (device == null)
            {
                device = new Device(settings);
                device.Start();
            }
            return device;
        }

        /// <summary>Stops the stand-in; the next Start begins a new one.</summary>
        public static void Stop()
        {
            device.Stop();
            device = null;
        }
    }

    static class Ui
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Members).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, Members).SetValue(owner, value);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            try
            {
                return owner.GetType().GetMethod(method, Members).Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static void Click(object form, string handler)
        {
            Call(form, handler, form, EventArgs.Empty);
        }

        /// <summary>
        /// Runs action and closes each message box that it shows; returns their texts.
        /// </summary>
        public static List<string> Answering(Action action)
        {
            List<string> texts = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add(Get<string>(box, "msgbox_text"));
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        /// <summary>
        /// Presses Connect on a new MainForm for the module's address; returns the form it opened.
        /// </summary>
        public static Form Connect(MainForm main, string address = Module.Address)
        {
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            Get<TextBox>(main, "tbIP").Text = address;
            Click(main, "btConnect_Click");
            return Application.OpenForms.Cast<Form>().Except(before).SingleOrDefault(f => f.Name.StartsWith("formDiagnostic_"));
        }
    }
}
