/*
 * Records for adapter errors: time found, description and ThunderboltError value.
 */
namespace FrameControl.Networking.Thunderbolt.Errors {

    using System;

    public class AdapterError {
        public DateTime Time_ErrorFound;
        public string ErrorDescription;
        public ThunderboltError Error;
    }

    public class AdapterErrors {
    }
}
