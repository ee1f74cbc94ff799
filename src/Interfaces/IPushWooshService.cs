/*
 * Sends a push with a title and message to a phone.
 */
using System.Threading.Tasks;

namespace Plugin.App.Interfaces
{
    public interface IPushWooshService
    {
        Task SendPush(string phone, string title, string message);
    }
}
