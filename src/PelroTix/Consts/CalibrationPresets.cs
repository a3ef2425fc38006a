namespace PelroTix.Consts
{
    /// <summary>
    /// Hard coded values for certain resources.
    /// </summary>
    public static class CalibrationPresets
    {
        /// <summary>
        /// ACM1 sensitivity correction as frequency and gain pairs.
        /// </summary>
        public static readonly float[] acm1 = new float[]
        {
            2.5f, -3.0596f,
            3.15f, -1.9311f,
            4f, -1.2223f,
            5f, -0.8325f,
            6.3f, -0.568f,
            8f, -0.4067f,
            10f, -0.1193f,
            12.5f, -2.6638f,
            16f, -5.7046f,
            20f, -2.7933f,
            25f, -1.2282f,
            31.5f, -0.2395f,
            40f, 0.0568f,
            50f, 0.1434f,
            63f, 0.1501f,
            80f, 0.1251f,
            100f, 0.0938f,
            125f, 0.0695f,
            160f, 0.0831f,
            200f, 0.084f,
            250f, 0.1349f,
            315f, 0.0633f,
            400f, 0.0502f,
            500f, 0.0421f,
            630f, -0.0153f,
            800f, 0.0109f,
            1000f, 0.055f,
            1250f, 0.1054f,
            1600f, 0.1479f,
            2000f, 0.0809f,
            2500f, 0.1217f,
            3150f, -0.0049f,
            4000f, 0.4384f,
            5000f, 0.8166f,
            6300f, 0.9691f,
            8000f, 0.6376f,
            10000f, -0.6663f,
            12500f, -2.8161f,
            16000f, -5.4461f
        };
    }
}
