/*
 * Contract for per-face CIP output bookkeeping keyed by face index. It covers a colour-to-file map
 * per face, a readiness check, acquisition, and reporting of finished colour files and the face's
 * ink file.
 */
using Beldevo.Collections;
using Beldevo.Workflow.Process;
using System.Collections.Generic;
using Beldevo.Brabetra;

namespace Beldevo.Brabetra.JTP.Screen.Plugin
{
    public interface ICIPStore
    {
        Dictionary<string, string> this[int faceInx] { get; }

        bool IsReady(int faceInx);

        string Acquire(int faceInx);

        void Ready(int faceInx, string color, string file);

        void FaceReady(int faceInx, string inkFile);
    }
} // namespace Beldevo.Brabetra.JTP.Screen.Plugin
