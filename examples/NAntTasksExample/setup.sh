#!/bin/bash
# Makes the example's work folder: links named <tool>.exe to the Debian clang/llvm tools (the 032
# tasks run <installdir>\bin\<tool>.exe), the asm-mcs stand-in as an install folder, Mono file-registry
# entries (MONO_REGISTRY_PATH=<folder>/registry) naming two LLVM and two asm-mcs versions, sample C,
# C++ and assembler sources, and a local svn repository with a checked-out C# project.
# Usage: setup.sh FOLDER
set -e
repo=$(cd "$(dirname "$0")/../.." && pwd)
mkdir -p "$1" && cd "$1"
dir=$(pwd)

mkdir -p llvm/bin tools/asm-mcs/Include src asm/inc
for tool in clang clang++ llvm-ar llvm-objcopy llvm-objdump llvm-strip clang-tidy; do
    ln -sf "$(command -v $tool)" "llvm/bin/$tool.exe"
done
ln -sf "$repo/stubs/asm-mcs/asm-mcs.exe" tools/asm-mcs/asm-mcs.exe
echo 'VENDOR_ID = 7' > tools/asm-mcs/Include/vendor.inc

# seed <key path> <INSTALL_DIR>: one key of Mono's file registry under HKEY_LOCAL_MACHINE
seed() {
    mkdir -p "registry/LocalMachine/$1"
    printf '<values>\n<value name="INSTALL_DIR"\ntype="string">%s</value>\n</values>\n' "$2" > "registry/LocalMachine/$1/values.xml"
}
seed software/llvm/arm/14.0 "$dir/llvm"
seed software/llvm/arm/14.1 "$dir/llvm"
seed software/ixdalin/asm-mcs/3.1 "$dir/tools/asm-mcs"
seed software/ixdalin/asm-mcs/3.2 "$dir/tools/asm-mcs"

printf '#ifndef CALC_H\n#define CALC_H\n#define OFFSET 2\nint add(int a, int b);\nint scale(int a);\n#endif\n' > src/calc.h
printf '#include "calc.h"\nint add(int a, int b) { if (a < 0) return b; return a + b + OFFSET; }\n' > src/calc.c
printf '#include "calc.h"\nint main(void) { return add(1, scale(EXAMPLE)) == 5 ? 0 : 1; }\n' > src/main.c
printf 'extern "C" int scale(int a) { return a * 2; }\n' > src/scale.cpp
printf "Checks: '-*,readability-braces-around-statements'\n" > src/tidy.yml
printf '.include "vendor.inc"\n.include "board.inc"\nstart: mov r1, BOARD\n' > asm/boot.s
echo 'BOARD = 1' > asm/inc/board.inc

rm -rf svnrepo wc
svnadmin create svnrepo
svn checkout -q "file://$dir/svnrepo" wc
mkdir -p wc/Demo/Properties
echo '<Project Sdk="Microsoft.NET.Sdk" />' > wc/Demo/Demo.csproj
printf 'using System.Reflection;\n[assembly: AssemblyVersion("1.0.0.0")]\n[assembly: AssemblyFileVersion("1.0.0.0")]\n' > wc/Demo/Properties/AssemblyInfo.cs
svn add -q wc/Demo
svn commit -q -m "Demo project" wc
svn update -q wc
echo "ready: cd $1 && MONO_REGISTRY_PATH=\$PWD/registry mono <repo>/examples/NAntTasksExample/bin/Debug/net48/NAntTasksExample.exe"
