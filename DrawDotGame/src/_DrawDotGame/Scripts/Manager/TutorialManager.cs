/*
 * Empty manager class deriving from BaseManager that adds no members of its own.
 */
using _DrawDotGame.Scripts.Arguments;
using _DrawDotGame.Scripts.LevelEditor;
using AlriLin.DI;
using UniRx;

namespace _DrawDotGame.Scripts.Manager
{
    public class TutorialManager : BaseManager
    {
    }
}
