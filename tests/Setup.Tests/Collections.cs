using Xunit;

// The tests share the installed products, Windows Installer's settings and the Windows Forms
// message loop of one process: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
