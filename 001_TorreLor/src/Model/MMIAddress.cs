/*
 * Address split into street number, street, suburb, state enum and numeric post code, alongside
 * the full text and two validity flags that have no logic of their own.
 */
namespace TorreLor.Model
{
    public class MMIAddress
    {
        public string StreetNo { get; set; }

        public string Street { get; set; }

        public string Suburb { get; set; }

        public MMIState State { get; set; }

        public int PostCode { get; set; }

        public string FullAddress { get; set; }

        public bool ShortAddressValid { get; set; }
        

        public bool Valid { get; set; }
    }
}
