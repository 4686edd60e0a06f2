#!/bin/sh
# Stand-in for the Windows ProductID: Mono keeps its registry in files, so this writes a
# ProductID made from /etc/machine-id into Mono's machine registry when it holds none.
d="/etc/mono/registry/LocalMachine/software/microsoft/windows nt/currentversion"
grep -qs '"ProductID"' "$d/values.xml" && exit 0
mkdir -p "$d"
id=$(cut -c1-20 /etc/machine-id)
printf '<values>\n<value name="ProductID"\ntype="string">%s-%s-%s-%s</value>\n</values>\n' \
    $(echo "$id" | cut -c1-5) $(echo "$id" | cut -c6-10) $(echo "$id" | cut -c11-15) $(echo "$id" | cut -c16-20) > "$d/values.xml"
