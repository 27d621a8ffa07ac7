// Windows Forms under Mono and the loopback devices some tests start don't take parallel test classes well.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
