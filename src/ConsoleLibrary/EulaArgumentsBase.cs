namespace ConsoleLibrary
{
    /// <summary>
    /// The arguments that every tool takes.
    /// </summary>
    public abstract class EulaArgumentsBase
    {
        [Parameter("Shows more of what the tool does.")]
        public bool Verbose;

        [Parameter("Accepts the licence agreement without asking.")]
        public bool AcceptEula;
    }
}
