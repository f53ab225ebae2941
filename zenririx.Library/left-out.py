#!/usr/bin/env python3
# Recomputes the "left out" ItemGroup of zenririx.Library.csproj: starting from every file of the parts
# (less the permanent "repeats" group), it builds the library and leaves out each file with a compiler error, with
# that first error as its reason, until the library builds. Run from anywhere after a restore:
#   python3 zenririx.Library/left-out.py && dotnet build zenririx.slnx
import os, re, subprocess, sys

here = os.path.dirname(os.path.abspath(__file__))
root = os.path.dirname(here)
proj = os.path.join(here, 'zenririx.Library.csproj')
pat = re.compile(r'^(.+?)\((\d+),(\d+)\): error (CS\d+): (.*) \[')

def esc(x):
    return x.replace('--', '- -').replace('&', '&amp;').replace('<', '&lt;').replace('>', '&gt;')

text = open(proj).read()
part = re.compile(re.escape(root) + '/(%s)/' % '|'.join(map(re.escape, re.findall(r'<Compile Include="\.\./([^/]+)/\*\*/\*\.cs" />', text))))
repeats = re.search(r'<ItemGroup Label="repeats">(.*?)</ItemGroup>', text, re.S).group(1)
removed = {}

def write():
    txt = re.sub(r'  <ItemGroup Label="left out">.*?</ItemGroup>\n', '', open(proj).read(), flags=re.S)
    lines = ['  <ItemGroup Label="left out">']
    for f in sorted(removed):
        lines.append('    <Compile Remove="%s" /> <!-- %s -->' % (esc(os.path.relpath(f, here)), esc(removed[f])))
    lines.append('  </ItemGroup>\n')
    open(proj, 'w').write(txt.replace('</Project>', '\n'.join(lines) + '</Project>'))

for step in range(60):
    write()
    out = subprocess.run(['dotnet', 'build', '--no-restore', '-v', 'q', proj], capture_output=True, text=True).stdout
    errors = {}
    for line in out.splitlines():
        m = pat.match(line)
        if m and part.match(m.group(1)) and m.group(1) not in removed:
            errors.setdefault(m.group(1), '%s: %s' % (m.group(4), m.group(5)[:160]))
    if not errors:
        other = sorted(set(l for l in out.splitlines() if ' error ' in l))
        if other:
            print('errors outside the parts:\n' + '\n'.join(other[:30]))
        print('left out: %d files, after %d builds' % (len(removed), step + 1))
        sys.exit(1 if other else 0)
    removed.update(errors)
