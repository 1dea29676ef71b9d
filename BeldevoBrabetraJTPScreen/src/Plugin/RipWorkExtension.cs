/*
 * Builds the log label for RIP work: the face name, plus the colour in brackets when
 * pre-separated, e.g. F1[K].
 */
namespace Beldevo.Brabetra.JTP.Screen.Plugin {
    public static class RipWorkExtension {
        public static string WorkSubject(this IRipWorkInfo info) {
            var prefix = info.Sheet.FaceName;
            if (info.isPresep) {
                prefix = string.Format("{0}[{1}]", prefix, info.Color);
            }
            return prefix;
        }
    }
}
