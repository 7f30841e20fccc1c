namespace CyvaVio.Desktop.Agent.ADC
{
    public static class ADCConstants
    {
        /// <summary>
        /// The account kind the session start reports as UserType (a number).
        /// </summary>
        public enum RegistrationType
        {
            Individual = 0,
            Company = 1
        }
    }
}
