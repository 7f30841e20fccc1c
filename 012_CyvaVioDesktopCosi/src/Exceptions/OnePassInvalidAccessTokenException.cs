namespace CyvaVio.DesktopCosi.Exceptions
{
    public class OnePassInvalidAccessTokenException : OnePassException
    {
        public OnePassInvalidAccessTokenException(string message)
            : base(message)
        {
        }
    }
}
