// Stand-in for the Firebase sign-in library: the signed-in client, whose sign-out needs no server.
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class FirebaseAuthClient
    {
        /// <summary>
        /// No sign-in server is at hand: sign-out completes at once.
        /// </summary>
        public Task SignOutAsync()
        {
            return Task.CompletedTask;
        }
    }
}

namespace Firebase.Auth.UI
{
    public class FirebaseUI
    {
        public static FirebaseUI Instance { get; } = new FirebaseUI();

        public FirebaseAuthClient Client { get; } = new FirebaseAuthClient();
    }
}
