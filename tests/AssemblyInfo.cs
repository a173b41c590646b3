// The host runs are real time where the version check talks to its server: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
