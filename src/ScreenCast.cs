/*
 * Holds one recording's title, description, privacy flag, creation time and file path, which the
 * main form binds to its grid. Saved is never set by the constructor, so a new cast starts
 * unsaved.
 */
using System;

namespace ScreencastRecorder
{
    public class ScreenCast
    {
        private String mFileName;
        private String mDescription;
        private DateTime mCreated;
        private String mTitle;
        private bool mPrivate;
        private bool mSaved;

        public ScreenCast(String title, String description, 
            bool Private, String fileName, DateTime created)
        {
            mTitle = title;
            mCreated = created;
            mDescription = description;
            mPrivate = Private;
            mFileName = fileName;
        }

        public bool Saved
        {
            get { return mSaved; }
            set { mSaved = value; }
        }

        public String FileName
        {
            get { return mFileName; }
        }
        
        /// <summary>
        /// Gives only the short time of creation, e.g. "3:07 PM", for the grid's Created column;
        /// the date is not shown.
        /// </summary>
        public String created
        {
            get { return mCreated.ToShortTimeString(); }
        }

        public String Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public String Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }

        public bool Private
        {
            get { return mPrivate; }
            set { mPrivate = value; }
        }
    }
}
