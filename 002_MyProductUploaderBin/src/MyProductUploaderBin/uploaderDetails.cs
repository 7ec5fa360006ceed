namespace LordeFen
{
    class uploaderDetails
    {
        public string bucketID;
        public string identityID ;
        public AmazonUploader  AUL;
    }
}
