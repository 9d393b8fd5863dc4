/*
 * Holds one auto-play action: the application path and arguments, plus description, key and file
 * names. It also carries an importance index that both constructors set to 100. An entry whose
 * index is set below 100 counts as an Ellemex player.
 */
using System;

namespace Ellemex.Recode.Utilities
{
    public class AutoPlayInfo
    {
        public AutoPlayInfo(string appFullPath, string arguments, bool systemDefaultPlayer = false)
        {
            _systemDefaultPlayer = systemDefaultPlayer;
            AppFullPath = appFullPath;
            Arguments = arguments;
            ImportanceIndex = DEFAULT_IMPORTANCE_INDEX;
        }

        public AutoPlayInfo(bool systemDefaultPlayer = false)
        {
            ImportanceIndex = DEFAULT_IMPORTANCE_INDEX;
            _systemDefaultPlayer = systemDefaultPlayer;
        }


        // get the description for the auto play action
        public String Description
        {
            get;
            set;
        }
        public String KeyName
        {
            get;
            set;
        }
        public String FileName
        {
            get;
            set;
        }
        public int ImportanceIndex
        {
            get;
            set;
        }
        public String AppFullPath;
        public String Arguments;

        /// <summary>
        /// Only an index below the default counts. For example, 99 returns true, while 100 or any
        /// higher value returns false.
        /// </summary>
        public bool IsEllemexPlayer()
        {
            return ImportanceIndex < DEFAULT_IMPORTANCE_INDEX;
        }
        static int DEFAULT_IMPORTANCE_INDEX = 100;
        bool _systemDefaultPlayer = false;
    }
}
