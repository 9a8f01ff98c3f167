namespace DBShell { public static class Translator {} }
