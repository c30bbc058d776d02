// The router's files name IXMETRA's Bytes, ComOpenState, Parser and Utility without a using.
global using IXMETRA;
global using IXMETRA.IO;
