/*
 * Holds a numeric fit id and a description; Text joins them as "id:description".
 */
namespace RalvaBex
{
    public class FitParameter
    {
        public int FitId { get; set; }
        public string Description { get; set; }

        public string Text { get => $"{FitId}:{Description}"; }
    }
}
