#!/usr/bin/env python3
"""Writes string values into Mono's HKEY_LOCAL_MACHINE (kept under /etc/mono/registry), keeping the
key's other values: set-registry.py 'SOFTWARE\\Beldevo\\Elecroc' JobPath=/some/folder ..."""
import os, sys
import xml.etree.ElementTree as ET

key, pairs = sys.argv[1], sys.argv[2:]
folder = os.path.join('/etc/mono/registry/LocalMachine', *key.lower().split('\\'))
path = os.path.join(folder, 'values.xml')
os.makedirs(folder, exist_ok=True)
root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element('values')
for pair in pairs:
    name, value = pair.split('=', 1)
    for old in [v for v in root if v.get('name') == name]:
        root.remove(old)
    ET.SubElement(root, 'value', name=name, type='string').text = value
ET.ElementTree(root).write(path, encoding='unicode')
