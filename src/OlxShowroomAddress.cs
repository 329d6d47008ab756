/*
 * Holds a showroom's postal address and coordinates as settable strings, without validation.
 */
namespace Obsalin
{
    public class OlxShowroomAddress
    {
        public string Pincode { set; get; }
        public string addressLine1 { set; get; }
        public string addressLine2 { set; get; }


        public string locality { set; get; }
        public string city { set; get; }
        public string state { set; get; }



        /// <summary>
        /// Coordinates are strings, so callers must parse them before numeric use.
        /// </summary>
        public string latitude { set; get; }
        public string longitude { set; get; }
    }
}
