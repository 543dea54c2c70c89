// Stand-in for the EQATEC.Analytics.Monitor analytics service: no service is reached; each call is
// written to the console.
using System;

namespace EQATEC.Analytics.Monitor
{
    public interface IAnalyticsMonitor
    {
        void Start();
        void Stop();
        void TrackFeature(string featureName);
        void TrackFeatureValue(string featureName, long value);
        void TrackFeatureStart(string featureName);
        void TrackFeatureStop(string featureName);
        void TrackException(Exception exception, string message);
        void SendLog(string message);
        void SendLog(string message, object data);
    }

    public static class AnalyticsMonitorFactory
    {
        /// <summary>
        /// The product key is ignored in this stub. The library's factory uses it to tie what the
        /// monitor sends to a product on the analytics service.
        /// </summary>
        public static IAnalyticsMonitor Create(string productKey) { return new ConsoleMonitor(); }

        class ConsoleMonitor : IAnalyticsMonitor
        {
            static void Log(string text) { Console.WriteLine("[analytics] " + text); }

            public void Start() { Log("start"); }
            public void Stop() { Log("stop"); }
            public void TrackFeature(string featureName) { Log("feature " + featureName); }
            public void TrackFeatureValue(string featureName, long value) { Log("feature " + featureName + " = " + value); }
            public void TrackFeatureStart(string featureName) { Log("feature start " + featureName); }
            public void TrackFeatureStop(string featureName) { Log("feature stop " + featureName); }
            public void TrackException(Exception exception, string message) { Log("exception " + message + ": " + exception); }
            public void SendLog(string message) { Log(message); }
            public void SendLog(string message, object data) { Log(message + " " + data); }
        }
    }
}
