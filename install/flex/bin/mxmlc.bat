#!/bin/bash
# Stand-in for the Flex SDK's mxmlc compiler (not a compiler): checks that the MXML or ActionScript
# input is well-formed and that every @Embed / [Embed] source exists, then writes a placeholder SWF that
# holds the source to the file named by -output. Errors go to stderr with a non-zero exit, like mxmlc.
# Usage: mxmlc.bat <file.mxml|file.as> [-output <file.swf>] [other mxmlc options, ignored]
exec python3 - "$@" <<'PYTHON'
import os, re, struct, sys
import xml.dom.minidom

def path(p):
    return p.replace('\\', '/')

args, source, output = sys.argv[1:], None, None
i = 0
while i < len(args):
    a = args[i]
    if a in ('-output', '-o') and i + 1 < len(args):
        output = path(args[i + 1]); i += 1
    elif a.startswith('-output='):
        output = path(a[len('-output='):])
    elif not a.startswith('-') and source is None:
        source = path(a)
    i += 1
if source is None:
    sys.exit('Error: a target file must be specified')
if not os.path.isfile(source):
    sys.exit('Error: unable to open \'%s\'' % source)
if output is None:
    output = os.path.splitext(source)[0] + '.swf'

text = open(source, encoding='utf-8-sig').read()
errors = []
if source.lower().endswith('.mxml'):
    try:
        xml.dom.minidom.parseString(text.encode('utf-8'))
    except Exception as e:
        errors.append('%s: Error: %s' % (source, e))
else:
    # ActionScript: brackets must balance outside strings, comments and XML literals
    code = re.sub(r'=\s*<(\w+)[\s>].*?</\1>', '=', text, flags=re.S)
    code = re.sub(r'//[^\n]*|/\*.*?\*/|"(?:\\.|[^"\\\n])*"|\'(?:\\.|[^\'\\\n])*\'', '', code, flags=re.S)
    stack = []
    for n, line in enumerate(code.split('\n'), 1):
        for c in line:
            if c in '([{':
                stack.append((c, n))
            elif c in ')]}':
                if not stack or '([{'[')]}'.index(c)] != stack.pop()[0]:
                    errors.append('%s(%d): Error: Syntax error: unexpected \'%s\'.' % (source, n, c))
    for c, n in stack:
        errors.append('%s(%d): Error: Syntax error: \'%s\' is not closed.' % (source, n, c))

folder = os.path.dirname(os.path.abspath(source))
for m in re.finditer(r'Embed\(\s*(?:source\s*=\s*)?([\'"])(.*?)\1', text):
    embed = path(m.group(2).replace('&apos;', "'"))
    if not os.path.isfile(os.path.join(folder, embed)):
        line = text.count('\n', 0, m.start()) + 1
        errors.append('%s(%d): Error: Unable to resolve \'%s\' for transcoding' % (source, line, embed))

if errors:
    sys.exit('\n'.join(errors))

# A placeholder SWF: header (empty stage, 24 fps, one frame), the compiled source as binary data (tag 87, id 1:
# what a SWF holds of its code and embedded XML, to be read back), ShowFrame and End tags.
data = struct.pack('<HI', 1, 0) + text.encode('utf-8')
body = bytes([0x00, 0x00, 0x18, 0x01, 0x00]) + struct.pack('<HI', (87 << 6) | 0x3f, len(data)) + data + bytes([0x40, 0x00, 0x00, 0x00])
open(output, 'wb').write(b'FWS' + bytes([10]) + struct.pack('<I', 8 + len(body)) + body)
print('%s (%d bytes)' % (os.path.abspath(output), 8 + len(body)))
PYTHON
