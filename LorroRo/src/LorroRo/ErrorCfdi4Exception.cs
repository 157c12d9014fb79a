using System;

namespace LorroRo
{
    public class ErrorCfdi4Exception : Exception
    {
        /// <summary>
        /// Hands the text to the base Exception, which returns it as Message.
        /// </summary>
        public ErrorCfdi4Exception(string mensaje) : base(mensaje)
        {
            
        }
    }
}
