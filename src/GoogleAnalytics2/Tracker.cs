/*
 * Declares a Tracker whose constructor and tracking methods have empty bodies; only the CId
 * property holds data.
 */
namespace GoogleAnalytics2
{
    using System.Security.Cryptography;

    public class Tracker
    {
        public Tracker(string s1, string s2)
        {

        }
        public void TrackPageView(string s1, string s2)
        {
        }

        public void TrackEvent(string s1, string s2)
        {
        }
        public string CId { get; set; }
    }
}
