/*
 * Reads the microphone settings from the global settings XML file in the user's application-data
 * folder and turns them into integer channel, sampling-rate and sample-size values. Instances are
 * built only by GetRecordInfo, which loads the file, selects three nodes and passes each node's
 * text to a parser. Each parser matches known prefixes to fixed values and otherwise returns a
 * default. After construction the values can only be read.
 */
using System;
using System.IO;
using System.Xml;

namespace TelbeTra.NarrationHandlers
{
    class RecordInfo
    {
        private int intChannels;
        private int intSamplingRate;
        private int intSampleSize;

        /// <summary>
        /// The private constructor means callers must use GetRecordInfo.
        /// </summary>
        private RecordInfo() { }

        public static RecordInfo GetRecordInfo()
        {
            RecordInfo ri = new RecordInfo();

            // Go to the Global Settings file, and find the microphone settings.

            XmlDocument xdoc = new XmlDocument();
            // The path is the ApplicationData folder, then PRODUCTNAME, then
            // GLOBAL_SETTINGS_FILENAME. Load throws if the file is missing or is not valid XML.
            xdoc.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Base.Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Base.Constants.GLOBAL_SETTINGS_FILENAME);

            // Binds JV_NAMESPACE as a prefix for GLOBAL_NAMESPACE so the prefixed Global step in
            // the XPath queries below resolves.
            XmlNamespaceManager xns = new XmlNamespaceManager(xdoc.NameTable);
            xns.AddNamespace(Base.Constants.JV_NAMESPACE, Base.Constants.GLOBAL_NAMESPACE);

            XmlNode xn1 = xdoc.SelectSingleNode(
                Base.Constants.JV_NAMESPACE + ":Global/MicrophoneSettings/Channels", xns);
            XmlNode xn2 = xdoc.SelectSingleNode(
                Base.Constants.JV_NAMESPACE + ":Global/MicrophoneSettings/SamplingRate", xns);
            XmlNode xn3 = xdoc.SelectSingleNode(
                Base.Constants.JV_NAMESPACE + ":Global/MicrophoneSettings/SampleSize", xns);

            // If a node is absent, SelectSingleNode returns null and reading InnerText throws
            // NullReferenceException.
            ri.intChannels = ri.ExtractChannels(xn1.InnerText);
            ri.intSamplingRate = ri.ExtractSamplingRate(xn2.InnerText);
            ri.intSampleSize = ri.ExtractSampleSize(xn3.InnerText);

            return ri;
        }

        private int ExtractChannels(string aString)
        {
            // Upper-casing lets values such as "mono" or "Stereo" match.
            aString = aString.ToUpper();
            if (aString.Equals("MONO") ||
                aString.StartsWith("1"))
                return 1;

            else if (aString.Equals("STEREO") ||
                aString.StartsWith("2"))
                return 2;

            // Any unrecognised text, including an empty string, yields 2.
            return 2;
        }

        private int ExtractSampleSize(string aString)
        {
            aString = aString.ToUpper();
            // "8-bit" yields 8 and "16 bit" yields 16. Anything else falls back to 16.
            if (aString.StartsWith("8"))
                return 8;
            else if (aString.StartsWith("16"))
                return 16;

            return 16;
        }

        private int ExtractSamplingRate(string aString)
        {
            aString = aString.ToUpper();
            // The same rate matches with a period, a comma or no separator, so "44,100 Hz" gives
            // 44100. An unlisted rate such as "48000" falls back to 22050.
            if (aString.StartsWith("44.100") || aString.StartsWith("44,100") || aString.StartsWith("44100"))
                return 44100;
            else if (aString.StartsWith("22.050") || aString.StartsWith("22,050") || aString.StartsWith("22050"))
                return 22050;
            else if (aString.StartsWith("11.025") || aString.StartsWith("11,025") || aString.StartsWith("11025"))
                return 11025;

            return 22050;
        }

        public int Channels
        {
            get { return intChannels; }
        }

        public int SamplingRate
        {
            get { return intSamplingRate; }
        }

        public int SampleSize
        {
            get { return intSampleSize; }
        }
    }
}
