/*
 * Declares a class whose only member is a parameterless constructor that does nothing.
 */
using System.IO.Pipes;

namespace QuaveTro.Infrastructure.Services
{
    public class NamedPipe
    {
        public NamedPipe() { }
    }
}
