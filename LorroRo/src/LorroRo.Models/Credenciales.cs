namespace LorroRo.Models
{
    /// <summary>The company's user at the CFDi broker; Password as the broker takes it (Base64).</summary>
    public class Credenciales
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
