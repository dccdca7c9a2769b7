// Message boxes, dialogs and the registry are shared by the whole process: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
