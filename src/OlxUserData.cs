/*
 * Holds a user's profile flags, contact details, images and showroom address as plain settable
 * properties without behavior.
 */
namespace Obsalin
{
    public class OlxUserData
    {
        public string about { set; get; }
        public bool anonymous { set; get; }
        public bool has_phone { set; get; }
        public int id { set; get; }
        /// <summary>
        /// Null until assigned; each element describes one image.
        /// </summary>
        public OlxUserImages[] images { set; get; }
        public bool is_banned { set; get; }

        public bool is_business { set; get; }

        public bool is_phone_visible { set; get; }

        public string lang { set; get; }
        /// <summary>
        /// Typed object, so callers must check its runtime shape.
        /// </summary>
        public object locations { set; get; }
        public string name { set; get; }
        public bool name_provided { set; get; }
        public string phone { set; get; }
        public OlxShowroomAddress showroom_address { set; get; }
        public string verification_status { set; get; }
    }
}
