using Xunit;

// Xamarin.Forms state (Application.Current, MessagingCenter, DependencyService) is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
