/*
 * Static wrapper around one analytics monitor. Start creates and starts it, and every other method
 * forwards to it only when it exists, so calls made before Start, or after Start returned false,
 * do nothing. Stop does not clear the field, so later calls still forward to the stopped monitor.
 */
using System;
using System.Windows;
using EQATEC.Analytics.Monitor;
using Microsoft.Xna.Framework.GamerServices;

namespace ValmeLor.Utility
{
    public class Monitor
    {
        private static IAnalyticsMonitor m_Monitor;

        public static bool Start()
        {
            // Returns false when the factory gives no monitor; calling Start again replaces the
            // stored monitor without stopping the previous one.
            m_Monitor = AnalyticsMonitorFactory.Create("YOUR_ANALYTICS_PRODUCT_KEY");
            if (m_Monitor == null)
            {
                return false;
            }
            m_Monitor.Start();
            return true;
        }

        public static void Stop()
        {
            if (m_Monitor != null)
            {
                m_Monitor.Stop();
            }
        }

        public static void TrackFeature(string featureName)
        {
            if (m_Monitor != null)
            {
                m_Monitor.TrackFeature(featureName);
            }
        }

        public static void TrackFeatureValue(string featureName, int value)
        {
            if (m_Monitor != null)
            {
                m_Monitor.TrackFeatureValue(featureName, value);
            }
        }

        public static void StartFeature(string featureName)
        {
            if (m_Monitor != null)
            {
                m_Monitor.TrackFeatureStart(featureName);
            }
        }

        public static void StopFeature(string featureName)
        {
            if (m_Monitor != null)
            {
                m_Monitor.TrackFeatureStop(featureName);
            }
        }

        public static void HandleException(Exception exc, string msg)
        {
            // FormatException instances are dropped here and never reported, whatever the message.
            if (exc is FormatException)
            {
                return;
            }

            if (m_Monitor != null)
            {
                m_Monitor.TrackException(exc, msg);
            }
        }

        public static void LogData(string data)
        {
            if (m_Monitor != null)
            {
                m_Monitor.SendLog(data);
            }
        }

        /// <summary>
        /// This overload sends the message together with an extra data object.
        /// </summary>
        public static void LogData(string msg, object data)
        {
            if (m_Monitor != null)
            {
                m_Monitor.SendLog(msg, data);
            }
        }
    }
}
