/*
 * Holds the fields read from the website's replies. The base class carries what any reply may
 * include: a message to show, a URL, an error text, a terminate request and a no-upload flag. Each
 * subclass adds the fields of one request. Website has the reply read into one of these objects
 * and passes it to RespondToCom, which acts on the base fields. The Has…, …Set, …Succeeded and …Ok
 * properties turn raw strings into the checks that callers make.
 */
using System;

namespace ScreencastRecorder
{
    public class MiriniaResponse
    {
        private string mMessage;
        private string mUrl;
        /// <summary>
        /// Nothing clears this flag once it is set, and RespondToCom exits the process when it is
        /// true.
        /// </summary>
        private bool terminate;
        private bool noUpload;
        private string mError;

        public string MiriniaError
        { 
            get { return mError; }
            set { mError = value; }
        }

        /// <summary>
        /// An empty message still counts as present; HasUrl, by contrast, treats empty as absent.
        /// </summary>
        public bool HasMessage
        {
            get { return mMessage != null; }
        }
        public string Message 
        { 
            get {return mMessage; }
            set { mMessage = value; }
        }

        public bool TerminateSet
        {
            get { return terminate; }
        }

        /// <summary>
        /// This property is write-only, and the assigned value is ignored. Assigning anything, even
        /// null or "false", sets the flag, so the field's mere presence requests termination.
        /// </summary>
        public String Terminate
        {
            set { terminate = true; }
        }

        public bool NoUpload
        {
            get { return noUpload; }
            set { noUpload = value; }
        }

        public string Url
        {
            get { return mUrl; }
            set { mUrl = value; }
        }

        public bool HasUrl
        {
            // Null and the empty string both mean that there is no URL.
            get { return mUrl != null && mUrl != ""; }
        }
    }


    class MiriniaClientId : MiriniaResponse
    {
        private string mId;
        public string Hash
        {
            get { return mId; }
            set { mId = value; }
        }
    }

    class MiriniaLogin : MiriniaResponse
    {
        private string mToken;
        public string Token
        {
            get { return mToken; }
            set { mToken = value; }
        }
        public bool IsTokenSet { get { return mToken != null; }}
    }

    class MiriniaUpload : MiriniaResponse
    {
        private string mScreencastId;

        public string ScreencastId
        {
            get { return mScreencastId; }
            set { mScreencastId = value; }
        }
    }

    class MiriniaVerify : MiriniaResponse
    {
        private string mStatusOK;

        public string StatusOK
        {
            get { return mStatusOK; }
            set { mStatusOK = value; }
        }


        public bool VerifySuceeded
        {
            get
            {
                // The match is exact and case-sensitive, so null, "pass" or any other text counts
                // as failure.
                return this.mStatusOK == "Pass";
            }
        }
    }

    class MiriniaVerifyPd : MiriniaResponse
    {
        private string mTokenOK;

        public string TokenOK
        {
            get { return mTokenOK; }
            set { mTokenOK = value; }
        }

        public bool VerifySuceeded
        {
            get
            {
                // This uses the same exact "Pass" test as MiriniaVerify, but on the token field.
                return this.mTokenOK == "Pass";
            }
        }
    }

    class MiriniaFinalize : MiriniaResponse
    {
        private string mStatus;
        private string mScreencastId;

        public string ScreencastId
        {
            get { return mScreencastId; }
            set { mScreencastId = value; }
        }

        public string Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }
    }

    class MiriniaCheckin : MiriniaResponse
    {
        private string mStatus;

        public string Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        public bool StatusOk
        {
            // The comparison is case-sensitive. A reply without a status leaves mStatus null,
            // which yields false.
            get { return mStatus == "Ok"; }
        }
    }

    class MiriniaChunkUploadStatus : MiriniaResponse
    {
        private string mStatus;

        public string Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }
        public bool StatusOk
        {
            // This uses the same exact "Ok" test as MiriniaCheckin.
            get { return mStatus == "Ok"; }
        }
    }

    class MiriniaQuickPass : MiriniaResponse
    {
        private string mPass;
        private string mId;
        public string Pass
        {
            get { return mPass; }
            set { mPass = value; }
        }
        public string Id
        {
            get { return mId; }
            set { mId = value; }
        }
    }

    class MiriniaUploadId : MiriniaResponse
    {
        private string mId;
        public string Id
        {
            get { return mId; }
            set { mId = value; }
        }
    }
}
