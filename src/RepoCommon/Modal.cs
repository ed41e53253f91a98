namespace RepoCommon;

// Окна модов поверх игры: открываются только в забеге и, пока открыты, забирают ввод у игры.
internal static class Modal
{
    internal static bool InRun() => SemiFunc.RunIsLevel();

    // Вызывается каждый кадр, пока окно открыто: курсор свободен, игрок не ходит и не вертит камерой.
    internal static void Hold()
    {
        SemiFunc.CursorUnlock(0.1f);
        SemiFunc.InputDisableMovement();
    }
}
