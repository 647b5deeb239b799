/*
 * Pairs an edition name with an integer rating. The constructor sets both, and both stay publicly
 * settable.
 */
namespace SystemInformation
{
    class SQLEditionCheck
    {
        public int edition_rating { get; set; }
        public string edition { get; set; }

        public SQLEditionCheck(int edition_rating, string edition)
        {
            this.edition_rating = edition_rating;
            this.edition = edition;
        }
    }
}
