namespace ElneTo
{
    /// <summary>
    /// Values shared by every platform head: notification kinds and the API and SNS names.
    /// </summary>
    public static class CommonAcrossPlatforms
    {
        public enum NotificationId
        {
            Unrecognized,
            NewBmail,
            Feedback,
            NewTransaction
        }

        /// <summary>
        /// The notificationTypeValue the server knows each kind by, e.g. "NewBmail".
        /// </summary>
        public static string GetStringFromNotificationId(NotificationId id)
        {
            return id.ToString();
        }

        public static string ApiDevName()
        {
            return "API_DEV_NAME";
        }

        public static string ApiCertName()
        {
            return "API_CERT_NAME";
        }

        public static string SnsPublicKey()
        {
            return "SNS_PUBLIC_KEY";
        }

        public static string SnsPrivateKey()
        {
            return "SNS_PRIVATE_KEY";
        }
    }
}
