namespace LiveSyncNET { public class Placeholder {} }
