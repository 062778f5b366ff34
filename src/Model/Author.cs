/*
 * Holds an author's username and profile URL as plain public fields.
 */
namespace S4Launcher.Model {
    public class Author {
        public string username;
        public string profile_url;
    }
}
