using Framework;
namespace BinaryDataManager.BinaryUtil
{
    /// <summary>
    /// Static registry of script-side callbacks; fields are volatile so a handler set on one thread
    /// is seen by the polling thread.
    /// </summary>
    public class RegisteredCallbackUtility
    {
        /* Callback handler set by the JS for prepare jobs call */
        public static volatile IJSFunction prepareJobs_ = null;

        /* Callback handler set by the JS for get next job call */
        public static volatile IJSFunction getJobs_ = null;

        /* Callback handler set by the JS for success callback call */
        public static volatile IJSFunction universalSucessCallback_ = null;

        /* Callback handler set by the JS for error callback call */
        public static volatile IJSFunction universalErrorCallback_ = null;

        /// <summary>
        /// Created by the static constructor; the class otherwise works only through its static
        /// members.
        /// </summary>
        public static volatile RegisteredCallbackUtility callBackUtility_ = null;

        static RegisteredCallbackUtility()
        {
            if (callBackUtility_ == null)
            {
                callBackUtility_ = new RegisteredCallbackUtility();
            }
        }

        public static void setPrepareJobsCallbackHandler(IJSFunction prepareJobs)
        {
            prepareJobs_ = prepareJobs;
        }

        /// <summary>
        /// May return null when nothing is registered; the polling loop calls it without a null
        /// check.
        /// </summary>
        public static IJSFunction getGetJobsCallBackHandler()
        {
            return getJobs_;
        }

        public static void setGetJobsCallBackHandler(IJSFunction getJobs_)
        {
            RegisteredCallbackUtility.getJobs_ = getJobs_;
        }

        /* Method to register the universal success callback handler */
        public static void setUniversalSucessCallbackHandler(IJSFunction universalSucessCallback)
        {
            universalSucessCallback_ = universalSucessCallback;
        }

        /*Method to register the callback
         *  which takes *args to process errors */
        public static void setUniversalErrorCallbackHandler(IJSFunction universalErrorCallback)
        {
            universalErrorCallback_ = universalErrorCallback;
        }

        /*Method to get registered prepare jobs handler */
        public static IJSFunction getPrepareJobsCallbackHandler()
        {
            return prepareJobs_;
        }

        public static IJSFunction getUniversalSucessCallbackHandler()
        {
            return universalSucessCallback_;
        }

        public static IJSFunction getUniversalErrorCallbackHandler()
        {
            return universalErrorCallback_;
        }
    }
}
