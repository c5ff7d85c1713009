/*
 * Declares an empty base type for UDP commands, with no members.
 */
namespace FrameControl.Networking.UDP.Commands
{
    public class BaseCommand
    {
    }
}
